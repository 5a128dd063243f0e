/*
 * A data point with read-only float coordinates, plus an optional tag object and a tag colour that
 * defaults to red.
 */
using System.Drawing;

namespace CALSANOR.PocketGraph
{
	public class Point
	{
		private float x;
		private float y;

		private object tag;
		/// <summary>
		/// The chained constructors keep this red default unless the four-argument form supplies a
		/// colour.
		/// </summary>
		private Color tagColor = Color.Red;

		public Point(float x, float y)
		{
			this.x = x;
			this.y = y;
		}

		public Point(float x, float y, object tag) : this(x, y) { this.tag = tag; }

		public Point(float x, float y, object tag, Color tagColor) : this(x, y, tag) { this.tagColor = tagColor; }

		public float X { get { return x; } }

		public float Y { get { return y; } }

		public object Tag
		{
			get { return tag; }
			set { tag = value; }
		}

		public Color TagColor
		{
			get { return tagColor; }
			set { tagColor = value; }
		}
	}
}
