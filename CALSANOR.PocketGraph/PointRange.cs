/*
 * Pairs an X and a Y Range, starting as a zero-width box around one point and grown by Stretch to
 * cover further points.
 */
using System;

namespace CALSANOR.PocketGraph
{
	public class PointRange
	{
		private Range x;
		private Range y;

		public PointRange(Point point) { x = new Range(point.X, point.X); y = new Range(point.Y, point.Y); }

		public void Stretch(Point point) { x.Stretch(point.X); y.Stretch(point.Y); }

		public Range X
		{
			get { return x; }
			set { x = value; }
		}

		public Range Y
		{
			get { return y; }
			set { y = value; }
		}
	}
}
