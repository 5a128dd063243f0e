using System;
using System.Collections.Specialized;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Windows.Forms;

namespace CALSANOR.PocketGraph
{
	/// <summary>
	/// X and Y are in data units from the first series' range. scaledX and scaledY are 0..1, with
	/// the origin at the bottom-left.
	/// </summary>
	public class GraphEventArgs : EventArgs
	{
		public float X;
		public float Y;
		public float scaledX;
		public float scaledY;

		public GraphEventArgs(float x, float y, float scaledX, float scaledY)
		{
			this.X = x;
			this.Y = y;
			this.scaledX = scaledX;
			this.scaledY = scaledY;
		}
	}
	
	public class Graph : Control
	{
		public delegate void GraphEventHandler(object sender, GraphEventArgs e);

		public event GraphEventHandler Hover;
		public event GraphEventHandler Click;
		
		private Series[] dataSource = null;
		private Series[] scaled = null;
		private Bitmap bitmap = null;

		private Axis xAxis = new Axis(AxisType.X);
		private Axis yAxis = new Axis(AxisType.Y);

		private int margin = 2;

		public Graph() { }

		public Series[] DataSource
		{
			get { return dataSource; }
			set { dataSource = value; }
		}

		public Series[] Scaled { get { return scaled; } }

		public Axis XAxis { get { return xAxis; } }

		public Axis YAxis { get { return yAxis; } }

		public int Margin
		{
			get { return margin; }
			set { margin = value; }
		}

		protected override void OnPaint(PaintEventArgs e)
		{
			// The bitmap is rebuilt only when the client size changes.
			if (bitmap == null || bitmap.Size != this.ClientSize) bitmap = new Bitmap(this.ClientSize.Width, this.ClientSize.Height);
			Graphics graphics = Graphics.FromImage(bitmap);
			try
			{
				graphics.Clear(this.BackColor);

				Pen pen = new Pen(Color.RoyalBlue);

				int doubleMargin = margin * 2;
				// The plot area is inset by Margin on each side. The -1 keeps the right and bottom
				// edges drawable. For example, width 100 with margin 2 gives x 2 and width 95.
				Rectangle rect = new Rectangle(margin, margin, this.Width - doubleMargin - 1, this.Height - doubleMargin - 1);
				xAxis.Draw(graphics, pen, rect);
				yAxis.Draw(graphics, pen, rect);
				pen.Dispose();

				if (dataSource != null)
				{
					scaled = new Series[dataSource.Length];
					for (int i = 0; i < dataSource.Length; i++)
					{
						Series series = dataSource[i];
						if (series != null)
						{
							// With an axis not auto-sized, the axis range overwrites the series'
							// own range, so every series shares one scale. Note that this changes
							// the Series passed in.
							if (!xAxis.AutoSize && series.Range != null) series.Range.X = xAxis.Range;
							if (!yAxis.AutoSize && series.Range != null) series.Range.Y = yAxis.Range;
							// Scaled keeps the last paint's results, with null entries where the
							// source series was null.
							scaled[i] = new Series(series.ScalePoints(), series.Color);
							this.DrawBarGraph(graphics, scaled[i], rect);
						}
					}
				}
			}
			finally
			{
				graphics.Dispose();
				e.Graphics.DrawImage(bitmap, 0, 0);
			}

			base.OnPaint(e);
		}

		protected override void OnPaintBackground(PaintEventArgs e) { /* Kills overhead. */ }

		/* Draws the series passed into the supplied rect. */
		private void DrawBarGraph(Graphics graphics, Series series, Rectangle rect)
		{
			Pen pen = new Pen(series.Color);

			// Points are expected in 0..1 on both axes. Y is flipped because screen Y grows
			// downward. For example, top 2, bottom 97 and Y 0.25 give 2 + 0.75 × 95 = 73.25. Each
			// step draws a horizontal line at the previous height, then a vertical line to the new
			// one.
			Point last = null;
			HybridDictionary brushes = new HybridDictionary();
			try
			{
				foreach (Point point in series.Points)
				{
					/* Create temp point using translation scheme */
					Point pt = new Point(
						rect.Left + point.X * (rect.Right - rect.Left),
						rect.Top + (1 - point.Y) * (rect.Bottom - rect.Top));
					
					/* Only if there is a last point to connect. */
					if (last != null)
					{
						/* Draw a line between the last point and this point to form one side of the bar. */
						graphics.DrawLine(pen, (int) last.X, (int) last.Y, (int) pt.X, (int) last.Y);
						/* Only if we are changing heights, draw a line to connect more sides to the bar. */
						if (pt.Y != last.Y) graphics.DrawLine(pen, (int) pt.X, (int) last.Y, (int) pt.X, (int) pt.Y);
					}
					
					/* If this point is a record, draw a point for it. */
					if (point.Tag != null)
					{
						/* Add new brush if it doesn't exist. */
						if (!brushes.Contains(point.TagColor)) brushes.Add(point.TagColor, new SolidBrush(point.TagColor));
						/* Draw point. */
						graphics.FillEllipse((Brush) brushes[point.TagColor], (int) pt.X - 2, (int) pt.Y - 2, 4, 4);
					}
					
					/* Store the point as last for next time. */
					last = pt;
				}
			}
			finally
			{
				pen.Dispose();
				foreach (Brush brush in brushes.Values) brush.Dispose();
			}
		}

		private GraphEventArgs GetGraphEventArgs(MouseEventArgs e)
		{
			/* Get PointRange. */
			PointRange range = (dataSource != null && dataSource.Length > 0 && dataSource[0] != null) ? dataSource[0].Range : null;
			/* If valid PointRange, proceed. */
			if (range != null)
			{
				/* Get scaled values with origin in relevant corner in upper-left. */
				float scaledX = ((float) e.X) / (this.ClientSize.Width - 1);
				// Inverted so 0 is the bottom. For example, height 101 and e.Y 25 give 1 - 25/100
				// = 0.75.
				float scaledY = 1 - ((float) e.Y) / (this.ClientSize.Height - 1);

				/* Use functions to get what the values are equal to in the real world. */
				float x = range.X.Unscale(scaledX);
				float y = range.Y.Unscale(scaledY);

				/* Return the object. */
				return new GraphEventArgs(x, y, scaledX, scaledY);
			}
			else return null;
		}

		protected override void OnMouseMove(MouseEventArgs e)
		{
			// The handler may be passed null when there is no data range.
			if (Hover != null) Hover(this, GetGraphEventArgs(e));
		}

		protected override void OnMouseUp(MouseEventArgs e)
		{
			if (Click != null) Click(this, GetGraphEventArgs(e));
		}
	}
}
