using System.Collections.Generic;
using System.Linq;
using Autodesk.Revit.DB;
using ElleTro.Extensions;
using NorteTec.Util;
using SkyCivAPI.Models;

namespace NorteTec.Extensions
{
    /// <summary>
    /// Plate outlines and openings of floors and walls, in Revit coordinates.
    /// </summary>
    public static class FloorExtensions
    {
        /// <summary>
        /// The corners of the floor's top face in order around it; its openings are not among them.
        /// </summary>
        public static IEnumerable<XYZ> surfaceMinusOpenings(this Floor floor)
        {
            var edges = Edges(floor);
            double top = edges.SelectMany(c => new[] { c.GetEndPoint(0).Z, c.GetEndPoint(1).Z }).Max();
            var topEdges = edges.Where(c => IsAt(c.GetEndPoint(0).Z, top) && IsAt(c.GetEndPoint(1).Z, top)).ToList();
            RevitExtensions.SortCurvesContiguous(topEdges);
            return topEdges.Select(c => c.GetEndPoint(0)).ToList();
        }

        /// <summary>
        /// One comma-separated list of node ids per opening of the floor, its corners taken onto the
        /// floor's top face; null when the floor has none. Corners not yet among the nodes are added.
        /// </summary>
        public static string[] FindFloorOpening(this Floor floor, List<Node> nodes)
        {
            var openings = Openings(floor);
            if (openings.Count == 0)
            {
                return null;
            }
            var outline = floor.surfaceMinusOpenings().ToList();
            return openings.Select(o => NodeIds(OpeningUtil.GetCenterlinesPoints(outline, FloorCorners(o.BoundaryRect)), nodes)).ToArray();
        }

        /// <summary>
        /// The corners of the wall's centre plane: its base line, then its top line backwards.
        /// </summary>
        public static IEnumerable<XYZ> surfaceMinusOpenings(this Wall wall)
        {
            var edges = Edges(wall);
            var heights = edges.SelectMany(c => new[] { c.GetEndPoint(0).Z, c.GetEndPoint(1).Z }).ToList();
            double bottom = heights.Min();
            var up = new XYZ(0, 0, heights.Max() - bottom);
            var ends = edges
                .Where(c => IsAt(c.GetEndPoint(0).Z, bottom) && IsAt(c.GetEndPoint(1).Z, bottom) && IsAt(c.Length, wall.WallType.Width))
                .Select(c => (c.GetEndPoint(0) + c.GetEndPoint(1)) / 2)
                .ToList();
            return new List<XYZ> { ends[0], ends[1], ends[1] + up, ends[0] + up };
        }

        /// <summary>
        /// One comma-separated list of node ids per opening of the wall, its corners taken onto the
        /// wall's centre plane. Corners not yet among the nodes are added.
        /// </summary>
        public static string[] FindSurfaceOpening(this Wall wall, Document doc, List<Node> nodes, IEnumerable<XYZ> surfacePoints)
        {
            var outline = surfacePoints.ToList();
            return Openings(wall).Select(o => NodeIds(OpeningUtil.GetCenterlinesPoints(outline, WallCorners(o.BoundaryRect)), nodes)).ToArray();
        }

        /// <summary>
        /// The node indices around the convex hull of the wall's outline.
        /// </summary>
        public static List<int> FindOuterLoop(this Wall wall, List<Node> nodes)
        {
            var outline = wall.surfaceMinusOpenings().Select(p => nodes.First(n => n.Index == RevitExtensions.findID(p.X, p.Y, p.Z, nodes))).ToList();
            ConcaveHull.Hull.setConvHull(outline);
            return ConcaveHull.Hull.hull_edges.Select(e => e.nodes[0].Index).ToList();
        }

        private static List<Curve> Edges(Element element)
        {
            return element.get_Geometry(new Options()).OfType<Solid>()
                .SelectMany(s => s.Edges.Cast<Edge>()).Select(e => e.AsCurve()).ToList();
        }

        private static List<Opening> Openings(Element host)
        {
            return new FilteredElementCollector(host.Document).OfClass(typeof(Opening)).Cast<Opening>()
                .Where(o => o.IsRectBoundary && o.Host?.Id == host.Id).ToList();
        }

        private static List<XYZ> FloorCorners(IList<XYZ> rect)
        {
            XYZ a = rect[0], b = rect[1];
            return new List<XYZ> { a, new XYZ(b.X, a.Y, a.Z), new XYZ(b.X, b.Y, a.Z), new XYZ(a.X, b.Y, a.Z) };
        }

        private static List<XYZ> WallCorners(IList<XYZ> rect)
        {
            XYZ a = rect[0], b = rect[1];
            return new List<XYZ> { a, new XYZ(b.X, b.Y, a.Z), b, new XYZ(a.X, a.Y, b.Z) };
        }

        private static string NodeIds(List<XYZ> points, List<Node> nodes)
        {
            return string.Join(",", points.Select(p => RevitExtensions.findID(p.X, p.Y, p.Z, nodes)));
        }

        private static bool IsAt(double value, double target)
        {
            return System.Math.Abs(value - target) < 1e-6;
        }
    }
}
