// Small working replacement for the ConcaveHull geometry code that RevitExtensions calls: the hull of
// a planar set of nodes, kept in static lists of edges. Only the convex hull is worked out; the
// concave edges stay as the caller left them.
using System;
using System.Collections.Generic;
using System.Linq;
using SkyCivAPI.Models;

namespace ConcaveHull
{
    public class Line
    {
        public Line(Node a, Node b)
        {
            nodes = new[] { a, b };
        }

        public Node[] nodes { get; }
    }

    public static class Hull
    {
        public static List<Line> hull_edges = new List<Line>();
        public static List<Line> hull_concave_edges = new List<Line>();

        /// <summary>
        /// Sets hull_edges to the convex hull of the points, in order around it. The points are
        /// projected on the coordinate plane in which they spread most.
        /// </summary>
        public static void setConvHull(List<Node> points)
        {
            double[] spread = { Spread(points, n => n.X), Spread(points, n => n.Y), Spread(points, n => n.Z) };
            int drop = Array.IndexOf(spread, spread.Min());
            Func<Node, double> u = drop == 0 ? (Func<Node, double>)(n => n.Y) : n => n.X;
            Func<Node, double> v = drop == 2 ? (Func<Node, double>)(n => n.Y) : n => n.Z;

            // Andrew's monotone chain.
            List<Node> sorted = points.OrderBy(u).ThenBy(v).ToList();
            Func<Node, Node, Node, double> cross = (o, a, b) => (u(a) - u(o)) * (v(b) - v(o)) - (v(a) - v(o)) * (u(b) - u(o));
            var hull = new List<Node>();
            foreach (var pass in new[] { sorted, Enumerable.Reverse(sorted).ToList() })
            {
                int start = hull.Count;
                foreach (Node p in pass)
                {
                    while (hull.Count >= start + 2 && cross(hull[hull.Count - 2], hull[hull.Count - 1], p) <= 0)
                        hull.RemoveAt(hull.Count - 1);
                    hull.Add(p);
                }
                hull.RemoveAt(hull.Count - 1);
            }
            hull_edges = hull.Select((n, i) => new Line(n, hull[(i + 1) % hull.Count])).ToList();
        }

        private static double Spread(List<Node> points, Func<Node, double> axis)
        {
            return points.Count == 0 ? 0 : points.Max(axis) - points.Min(axis);
        }
    }
}
