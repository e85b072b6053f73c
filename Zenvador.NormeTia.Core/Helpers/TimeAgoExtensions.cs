/*
 * Turns a past local time into a coarse English phrase. It picks the largest unit that fits and
 * truncates the count, taking a month as 30 days and a year as 365.
 */
using System;

namespace Zenvador.NormeTia.Core.Helpers
{
    public static class TimeAgoExtensions
    {
        /// <summary>
        /// How long ago a local time was, compared with DateTime.Now, e.g. "5 minutes ago".
        /// </summary>
        public static string TimeAgo(this DateTime value)
        {
            var span = DateTime.Now - value;
            // Anything under a minute reads as just now. So does any future time, because its span
            // is negative.
            if (span.TotalSeconds < 60)
                return "just now";
            if (span.TotalMinutes < 60)
                return Plural((int)span.TotalMinutes, "minute");
            if (span.TotalHours < 24)
                return Plural((int)span.TotalHours, "hour");
            if (span.TotalDays < 30)
                return Plural((int)span.TotalDays, "day");
            // Counts are truncated: 59 days gives 1 month and 400 days gives 1 year.
            if (span.TotalDays < 365)
                return Plural((int)(span.TotalDays / 30), "month");
            return Plural((int)(span.TotalDays / 365), "year");
        }

        private static string Plural(int count, string unit)
        {
            return count == 1 ? $"1 {unit} ago" : $"{count} {unit}s ago";
        }
    }
}
