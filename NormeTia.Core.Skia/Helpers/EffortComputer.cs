using System.Collections.Generic;
using Xamarin.Forms;

namespace NormeTia.Core.Skia.Helpers
{
	/// <summary>
	/// A colour band that starts at Threshold, a fraction (0..1) of the maximum.
	/// </summary>
	public class EffortSpan
	{
		public EffortSpan(float threshold, Color color, string label)
		{
			Threshold = threshold;
			Color = color;
			Label = label;
		}

		public float Threshold { get; }

		public Color Color { get; }

		public string Label { get; }
	}

	/// <summary>
	/// Colours a value by the spans it falls between. The spans are given in rising threshold order,
	/// at least two of them.
	/// </summary>
	public class EffortComputer
	{
		private readonly List<EffortSpan> _spans;

		/// <summary>
		/// defaultMax is not needed for the colour: every caller passes the maximum to GetColor.
		/// </summary>
		public EffortComputer(List<EffortSpan> spans, double defaultMax)
		{
			_spans = spans;
		}

		/// <summary>
		/// At or above the last threshold the last colour is returned, below the first the first;
		/// in between, the RGBA channels run linearly from one span's colour to the next.
		/// </summary>
		public Color GetColor(double value, double max)
		{
			var pct = value / max;
			var last = _spans[_spans.Count - 1];
			if (pct >= last.Threshold)
				return last.Color;
			if (pct <= _spans[0].Threshold)
				return _spans[0].Color;

			var i = 0;
			while (pct >= _spans[i + 1].Threshold)
				i++;
			var from = _spans[i];
			var to = _spans[i + 1];
			var t = (pct - from.Threshold) / (to.Threshold - from.Threshold);
			return new Color(
				from.Color.R + (to.Color.R - from.Color.R) * t,
				from.Color.G + (to.Color.G - from.Color.G) * t,
				from.Color.B + (to.Color.B - from.Color.B) * t,
				from.Color.A + (to.Color.A - from.Color.A) * t);
		}
	}
}
