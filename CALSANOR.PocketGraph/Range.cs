/*
 * A float interval that grows to include values, tests membership with 1% slack, and maps values
 * to and from a 0–1 fraction.
 */
using System;

namespace CALSANOR.PocketGraph
{
	public class Range
	{
		private float min;
		private float max;

		public Range(float min, float max)
		{
			this.min = min;
			this.max = max;
		}

		public void Stretch(float value)
		{
			if (value < min) min = value;
			if (value > max) max = value;
		}

		public bool Contains(float value)
		{
			/* Allow for a 1% buffer beyond each end of the range. */
			float offset = (max - min) * 0.01f;

			return (value >= min - offset) && (value <= max + offset);
		}

		/// <summary>
		/// A zero-width range maps every value to 0; min 10, max 20 maps 15 to 0.5.
		/// </summary>
		public float Scale(float value) { return max == min ? 0 : (value - min) / (max - min); }

		public float Unscale(float value) { return min + value * (max - min); }

		public float Min
		{
			get { return min; }
			set { min = value; }
		}

		public float Max
		{
			get { return max; }
			set { max = value; }
		}
	}
}
