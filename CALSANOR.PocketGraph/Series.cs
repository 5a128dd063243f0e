/*
 * Holds a list of Point objects with a colour, works out their bounding PointRange lazily, and
 * produces either a copy scaled to 0–1 on that range or the points nearest a target. ScalePoints
 * reads Range, so the bounds are computed on first use and cached; replacing that range's X or Y
 * changes which points later scaling keeps and how it maps them. ClosestPoints ranks points by
 * straight-line distance within a tolerance.
 */
using System;
using System.Drawing;
using System.Collections;

namespace CALSANOR.PocketGraph
{
        public class Series
        {
                private IList points;
                private PointRange range = null;

                private Color color = Color.LightGray;

                public Series(IList points) { this.points = points; }

                public Series(IList points, Color color) : this(points) { this.color = color; }

                public IList Points { get { return points; } }

                public Color Color { get { return color; } }

                /* Does not mutate the existing points, returns new ones. */
                public IList ScalePoints()
                {
                        // With an empty list this is null, but the loop below then never touches
                        // it and an empty array is returned.
                        PointRange range = this.Range;
                        ArrayList scaled = new ArrayList();

                        foreach (Point point in points)
                        {
                                // Points outside the range plus its 1% slack are dropped, so the
                                // result can be shorter than Points, and kept points near the
                                // edges can scale slightly below 0 or above 1.
                                if (range.X.Contains(point.X) && range.Y.Contains(point.Y))
                                        scaled.Add(new Point(range.X.Scale(point.X), range.Y.Scale(point.Y), point.Tag, point.TagColor));
                        }

                        return (Point[]) scaled.ToArray(typeof(Point));
                }

                /* Create a range of values based off min. and max values in collection. */
                public PointRange Range
                {
                        get
                        {
                                if (range == null)
                                {
                                        foreach (Point point in points)
                                        {
                                                // The first point seeds a zero-width range, and each
                                                // later point widens it.
                                                if (range == null) range = new PointRange(point);
                                                else range.Stretch(point);
                                        }
                                }
                                return range;
                        }
                }

                /// <summary>
                /// Pairs a point with its Euclidean distance to a target so that Sort orders the
                /// points nearest first.
                /// </summary>
                private class Distance : IComparable
                {
                        public double distance;
                        public Point point;

                        public Distance(Point point, Point target)
                        {
                                this.point = point;
                                Point p = new Point(Math.Abs(point.X - target.X), Math.Abs(point.Y - target.Y));
                                distance = Math.Sqrt(p.X * p.X + p.Y * p.Y);
                        }

                        public int CompareTo(Object obj) { return distance.CompareTo(((Distance) obj).distance); }
                }

                /* Returns points that are a certain distance from the target point. */
                public IList ClosestPoints(Point target, double tolerance, int maxSize)
                {
                        /* Create a distance-mapped arraylist of all points in this series. */
                        ArrayList distances = new ArrayList(points.Count);
                        foreach (Point point in points)
                        {
                                Distance d = new Distance(point, target);
                                if (d.distance <= tolerance) distances.Add(d);
                        }
                        distances.Sort();

                        /* Create a smaller array of the closest points. */
                        ArrayList results = new ArrayList(Math.Min(distances.Count, maxSize));
                        // Capacity was set to the smaller of the match count and maxSize, so at
                        // most maxSize of the nearest points are copied.
                        for (int i = 0; i < results.Capacity; i++) results.Add(((Distance) distances[i]).point);

                        return (Point[]) results.ToArray(typeof(Point));
                }
        }
}
