/*
 * Maps a speed reading to an effort color by clamping the reading and passing it to a shared
 * speed-based EffortComputer. That computer is built once from six ascending effort spans, and
 * their colors come from the running application's resource dictionary. Both computers get the
 * same spans and differ only in their last constructor argument: 180 for heartbeat and 2000 for
 * speed.
 */
using System;
using System.Collections.Generic;
using NormeTia.Core.Skia.Helpers;
using Xamarin.Forms;

namespace Zenvador.NormeTia.Core.Views
{
    public partial class TrailMaintenanceSurveyPage : ContentPage
    {
        internal static Color? GetSpeedColor(double point)
        {
            // Readings below 1, including zero and negatives, are raised to 1 before lookup, so
            // 0.4 is colored as 1. NaN fails the comparison and passes through unchanged.
            if (point < 1d)
                point = 1d;
            // The 2000 passed here matches the last argument that BySpeed was built with.
            return HumanEffortComputer.BySpeed.GetColor(point, 2000);
        }

        public static class HumanEffortComputer
        {
            public static EffortComputer ByHeartBeat { get; }
            public static EffortComputer BySpeed { get; }

            /// <summary>
            /// Runs once, on first access to either property. Application.Current must already hold
            /// every color key, because a missing key throws here. C# then raises a
            /// TypeInitializationException and leaves both properties unusable for all later calls.
            /// </summary>
            static HumanEffortComputer()
            {
                // Span thresholds ascend 0, 0.3, 0.6, 0.7, 0.8 and 0.9, each with its own color
                // and label.
                ByHeartBeat = new EffortComputer(
                    new List<EffortSpan>()
                    {
                        new EffortSpan(0, ResourcesHelper.GetResourceColor("ColorEffortUnknown"), "UNKNOWN"),
                        new EffortSpan(0.3f, ResourcesHelper.GetResourceColor("ColorEffortLightest"), "VERY LIGHT"),
                        new EffortSpan(0.6f, ResourcesHelper.GetResourceColor("ColorEffortLight"), "GENTLE"),
                        new EffortSpan(0.7f, ResourcesHelper.GetResourceColor("ColorEffortAerobic"), "AEROBIC"),
                        new EffortSpan(0.8f, ResourcesHelper.GetResourceColor("ColorEffortAnaerobic"), "ANAEROBIC"),
                        new EffortSpan(0.9f, ResourcesHelper.GetResourceColor("ColorEffortMax"), "MAX")
                    },
                    180d
                );

                BySpeed = new EffortComputer(
                    new List<EffortSpan>()
                    {
                        new EffortSpan(0, ResourcesHelper.GetResourceColor("ColorEffortUnknown"), "UNKNOWN"),
                        new EffortSpan(0.3f, ResourcesHelper.GetResourceColor("ColorEffortLightest"), "VERY LIGHT"),
                        new EffortSpan(0.6f, ResourcesHelper.GetResourceColor("ColorEffortLight"), "GENTLE"),
                        new EffortSpan(0.7f, ResourcesHelper.GetResourceColor("ColorEffortAerobic"), "AEROBIC"),
                        new EffortSpan(0.8f, ResourcesHelper.GetResourceColor("ColorEffortAnaerobic"), "ANAEROBIC"),
                        new EffortSpan(0.9f, ResourcesHelper.GetResourceColor("ColorEffortMax"), "MAX")
                    },
                    2000d
                );
            }
        }

        /// <summary>
        /// Resource helper usado para facilitar a busca de cores no momento de execucao da aplicação
        /// </summary>
        public static class ResourcesHelper
        {
            /// <summary>
            /// Retorna uma cor de recurso com base na sua chave. Caso esta não exista, uma exceção será lançada.
            /// </summary>
            /// <param name="key">chave da cor</param>
            public static Color GetResourceColor(string key)
            {
                // The key must exist and hold a Color. A value of another type fails the cast with
                // an InvalidCastException instead of the message below.
                if (Application.Current.Resources.TryGetValue(key, out var value))
                    return (Color) value;
                throw new InvalidOperationException($"key {key} not found in the resource dictionary");
            }
        }
    }
}
