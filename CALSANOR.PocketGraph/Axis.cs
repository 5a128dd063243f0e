/*
 * Holds one chart axis: its kind, an optional fixed Range and an auto-size flag, and draws the
 * axis as a single line along one edge of a rectangle.
 */
using System;
using System.Drawing;
using System.Windows.Forms;

namespace CALSANOR.PocketGraph
{
	public enum AxisType { X, Y }

	public class Axis
	{
		private AxisType type;
		private Range range;
		private bool autoSize = true;

		public Axis(AxisType type)
		{
			this.type = type;
		}

		public Range Range
		{
			get { return range; }
			// Assigning a range switches auto-sizing off; AutoSize must be set back to true to
			// turn it on again.
			set { range = value; autoSize = false; }
		}

		public bool AutoSize
		{
			get { return autoSize; }
			set { autoSize = value; }
		}
		
		public void Draw(Graphics graphics, Pen pen, Rectangle rect)
		{
			switch (type)
			{
				case AxisType.X:
					graphics.DrawLine(pen, rect.Left, rect.Bottom, rect.Right, rect.Bottom);
					break;
				case AxisType.Y:
					graphics.DrawLine(pen, rect.Left, rect.Top, rect.Left, rect.Bottom);
					break;
			}
		}
	}
}
