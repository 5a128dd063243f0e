/*
 * Checks the PocketGraph types and control directly: Range maps values to 0..1 and back, Series
 * derives its Range from its points and scales or searches them, and Graph is painted to a bitmap
 * through ViewTests.Paint.
 */
using System.Collections;
using CALSANOR.PocketGraph;
using Xunit;

public class GraphTests
{
	[Fact]
	public void RangeScalesBothWaysAndContainsWithinOnePercent()
	{
		Range range = new Range(10, 20);
		// In 10..20, 15 scales to (15-10)/10 = 0.5. Contains allows 1 percent of the span, 0.1
		// here, so 20.05 and 9.95 are in and 20.2 and 9.8 are out.
		Assert.Equal(0.5f, range.Scale(15));
		Assert.Equal(15f, range.Unscale(0.5f));
		Assert.True(range.Contains(20.05f));
		Assert.True(range.Contains(9.95f));
		Assert.False(range.Contains(20.2f));
		Assert.False(range.Contains(9.8f));
		// A range of zero width scales its only value to 0.
		Assert.Equal(0f, new Range(5, 5).Scale(5));
	}

	[Fact]
	public void SeriesRangeSpansItsPointsAndScalingDropsThoseOutside()
	{
		Series series = new Series(new Point[] { new Point(0, 0), new Point(10, 5, "tag"), new Point(5, -5) });
		Assert.Equal(0f, series.Range.X.Min);
		Assert.Equal(10f, series.Range.X.Max);
		Assert.Equal(-5f, series.Range.Y.Min);
		Assert.Equal(5f, series.Range.Y.Max);

		// Narrowing Y to 0..5 drops (5,-5). The point (10,5) then scales to (1,1) and keeps its
		// Tag.
		series.Range.Y = new Range(0, 5);
		IList scaled = series.ScalePoints();
		Assert.Equal(2, scaled.Count);
		Assert.Equal(0f, ((Point) scaled[0]).Y);
		Assert.Equal(1f, ((Point) scaled[1]).X);
		Assert.Equal("tag", ((Point) scaled[1]).Tag);
	}

	[Fact]
	public void ClosestPointsAreWithinToleranceNearestFirstAndAtMostMax()
	{
		Point far = new Point(0.5f, 0.5f), near = new Point(0.11f, 0.1f), nearer = new Point(0.1f, 0.1f), next = new Point(0.1f, 0.13f);
		Series series = new Series(new Point[] { far, near, next, nearer });
		// With tolerance 0.05, far is out, while nearer (distance 0), near (0.01) and next (0.03)
		// are in, nearest first. A max of 2 keeps the first two.
		IList points = series.ClosestPoints(new Point(0.1f, 0.1f), 0.05, 2);
		Assert.Equal(new Point[] { nearer, near }, (Point[]) points);
		Assert.Equal(3, series.ClosestPoints(new Point(0.1f, 0.1f), 0.05, 5).Count);
	}

	[Fact]
	public void GraphPaintsAnEmptySeriesAndFollowsANewSize()
	{
		Graph graph = new Graph();
		graph.Size = new System.Drawing.Size(240, 107);
		graph.YAxis.Range = new Range(0, 10);
		graph.DataSource = new Series[] { new Series(new Point[0]) };
		ViewTests.Paint(graph);
		Assert.Empty(graph.Scaled[0].Points);

		graph.Size = new System.Drawing.Size(240, 150);
		System.Drawing.Bitmap bitmap = ViewTests.Paint(graph);
		// Repainted at 150 pixels high, the RoyalBlue pixel 3 above the new bottom shows the
		// painting follows the new size.
		Assert.Equal(System.Drawing.Color.RoyalBlue.ToArgb(), bitmap.GetPixel(100, 150 - 3).ToArgb());
	}
}
