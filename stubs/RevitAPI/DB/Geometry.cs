// Plain stand-in for Revit's API: geometry with real vector maths. Curves are straight lines; a solid
// is a closed planar profile extruded along a vector, whose faces and edges are worked out from it.
// Elements keep their geometry objects and are saved with them in the JSON document file.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json;

namespace Autodesk.Revit.DB
{
    [JsonObject(MemberSerialization.OptIn)]
    public abstract class GeometryObject
    {
        internal abstract GeometryObject Transformed(Transform transform);

        /// <summary>Stand-in only: the points that bound the object, for bounding boxes.</summary>
        internal abstract IEnumerable<XYZ> BoundingPoints();
    }

    public abstract partial class Curve : GeometryObject
    {
        public abstract double Length { get; }

        public abstract XYZ GetEndPoint(int index);

        /// <summary>With normalized true, 0 is the start and 1 the end; else the parameter runs over the length.</summary>
        public abstract XYZ Evaluate(double parameter, bool normalized);
    }

    public partial class Line : Curve
    {
        [JsonProperty]
        private XYZ start;

        [JsonProperty]
        private XYZ end;

        private Line()
        {
        }

        /// <summary>
        /// Revit throws when the two points are closer than its short-curve tolerance; this stub
        /// accepts any points, even equal ones, whose zero length then makes unnormalized Evaluate
        /// divide by zero.
        /// </summary>
        public static Line CreateBound(XYZ endpoint1, XYZ endpoint2)
        {
            return new Line { start = endpoint1, end = endpoint2 };
        }

        public override double Length => start.DistanceTo(end);

        public override XYZ GetEndPoint(int index)
        {
            if (index != 0 && index != 1)
                throw new ArgumentOutOfRangeException(nameof(index));
            return index == 0 ? start : end;
        }

        public override XYZ Evaluate(double parameter, bool normalized)
        {
            double t = normalized ? parameter : parameter / Length;
            return start + (end - start) * t;
        }

        internal override GeometryObject Transformed(Transform transform) => CreateBound(transform.OfPoint(start), transform.OfPoint(end));

        internal override IEnumerable<XYZ> BoundingPoints() => new[] { start, end };
    }

    public class Edge : GeometryObject
    {
        private readonly Curve curve;

        internal Edge(Curve curve)
        {
            this.curve = curve;
        }

        public double ApproximateLength => curve.Length;

        public Curve AsCurve() => curve;

        internal override GeometryObject Transformed(Transform transform) => new Edge((Curve)curve.Transformed(transform));

        internal override IEnumerable<XYZ> BoundingPoints() => curve.BoundingPoints();
    }

    public class EdgeArray : IEnumerable
    {
        private readonly List<Edge> edges;

        internal EdgeArray(IEnumerable<Edge> edges)
        {
            this.edges = edges.ToList();
        }

        public int Size => edges.Count;

        public IEnumerator GetEnumerator() => edges.GetEnumerator();
    }

    public abstract partial class Face : GeometryObject
    {
        /// <summary>The corners of the face's outer boundary, in order around it.</summary>
        internal IList<XYZ> Corners { get; set; } = new List<XYZ>();

        /// <summary>
        /// Revit gives one loop for each boundary of the face, inner loops around holes included;
        /// this stub always gives a single loop, through the outer corners only.
        /// </summary>
        public IList<CurveLoop> GetEdgesAsCurveLoops()
        {
            CurveLoop loop = new CurveLoop();
            for (int i = 0; i < Corners.Count; i++)
                loop.Append(Line.CreateBound(Corners[i], Corners[(i + 1) % Corners.Count]));
            return new List<CurveLoop> { loop };
        }
    }

    public partial class PlanarFace : Face
    {
        internal PlanarFace(XYZ origin, XYZ normal, IEnumerable<XYZ> corners)
        {
            Origin = origin;
            FaceNormal = normal;
            Corners = corners.ToList();
        }

        public XYZ Origin { get; }

        public XYZ FaceNormal { get; }

        internal override GeometryObject Transformed(Transform transform) => new PlanarFace(transform.OfPoint(Origin), transform.OfVector(FaceNormal), Corners.Select(transform.OfPoint));

        internal override IEnumerable<XYZ> BoundingPoints() => new[] { Origin };
    }

    public class FaceArray : IEnumerable
    {
        private readonly List<Face> faces;

        internal FaceArray(IEnumerable<Face> faces)
        {
            this.faces = faces.ToList();
        }

        public int Size => faces.Count;

        public IEnumerator GetEnumerator() => faces.GetEnumerator();
    }

    public class Solid : GeometryObject
    {
        // The corners of the base profile, in order around it; the top profile is the base moved by
        // the extrusion vector.
        [JsonProperty]
        private List<XYZ> profile;

        [JsonProperty]
        private XYZ extrusion;

        private Solid()
        {
        }

        /// <summary>Stand-in only: the solid swept by a closed planar profile of lines moved along a vector.</summary>
        internal Solid(IEnumerable<Curve> profile, XYZ extrusion) : this(profile.Select(c => c.GetEndPoint(0)), extrusion)
        {
        }

        private Solid(IEnumerable<XYZ> corners, XYZ extrusion)
        {
            profile = corners.ToList();
            this.extrusion = extrusion;
        }

        public EdgeArray Edges
        {
            get
            {
                List<Edge> edges = new List<Edge>();
                for (int i = 0; i < profile.Count; i++)
                {
                    XYZ a = profile[i];
                    XYZ b = profile[(i + 1) % profile.Count];
                    edges.Add(new Edge(Line.CreateBound(a, b)));
                    edges.Add(new Edge(Line.CreateBound(a + extrusion, b + extrusion)));
                    edges.Add(new Edge(Line.CreateBound(a, a + extrusion)));
                }
                return new EdgeArray(edges);
            }
        }

        public FaceArray Faces
        {
            get
            {
                // The profile's normal, turned to point the way of the extrusion.
                XYZ up = AreaVector().Normalize();
                double side = up.DotProduct(extrusion) < 0 ? -1 : 1;
                up = up * side;
                List<Face> faces = new List<Face> { new PlanarFace(profile[0], up.Negate(), profile), new PlanarFace(profile[0] + extrusion, up, profile.Select(p => p + extrusion)) };
                for (int i = 0; i < profile.Count; i++)
                {
                    XYZ a = profile[i];
                    XYZ b = profile[(i + 1) % profile.Count];
                    faces.Add(new PlanarFace(a, (b - a).CrossProduct(extrusion).Normalize() * side, new[] { a, b, b + extrusion, a + extrusion }));
                }
                return new FaceArray(faces);
            }
        }

        public XYZ ComputeCentroid()
        {
            // Area-weighted centres of the fan of triangles from the first corner give the profile's
            // centre; the solid's centroid lies half the extrusion above it.
            XYZ normal = AreaVector().Normalize();
            XYZ sum = XYZ.Zero;
            double area = 0;
            for (int i = 1; i + 1 < profile.Count; i++)
            {
                double a = (profile[i] - profile[0]).CrossProduct(profile[i + 1] - profile[0]).DotProduct(normal) / 2;
                sum = sum + (profile[0] + profile[i] + profile[i + 1]) / 3 * a;
                area += a;
            }
            return sum / area + extrusion / 2;
        }

        private XYZ AreaVector()
        {
            XYZ sum = XYZ.Zero;
            for (int i = 1; i + 1 < profile.Count; i++)
                sum = sum + (profile[i] - profile[0]).CrossProduct(profile[i + 1] - profile[0]);
            return sum / 2;
        }

        internal override GeometryObject Transformed(Transform transform) => new Solid(profile.Select(transform.OfPoint), transform.OfVector(extrusion));

        internal override IEnumerable<XYZ> BoundingPoints() => profile.Concat(profile.Select(p => p + extrusion));
    }

    public class Mesh : GeometryObject
    {
        [JsonProperty]
        public IList<XYZ> Vertices { get; private set; } = new List<XYZ>();

        internal override GeometryObject Transformed(Transform transform) => new Mesh { Vertices = Vertices.Select(transform.OfPoint).ToList() };

        internal override IEnumerable<XYZ> BoundingPoints() => Vertices;
    }

    public class GeometryElement : GeometryObject, IEnumerable<GeometryObject>
    {
        private readonly List<GeometryObject> objects;

        internal GeometryElement(IEnumerable<GeometryObject> objects)
        {
            this.objects = objects.ToList();
        }

        public GeometryElement GetTransformed(Transform transform) => new GeometryElement(objects.Select(o => o.Transformed(transform)));

        public IEnumerator<GeometryObject> GetEnumerator() => objects.GetEnumerator();

        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();

        internal override GeometryObject Transformed(Transform transform) => GetTransformed(transform);

        internal override IEnumerable<XYZ> BoundingPoints() => objects.SelectMany(o => o.BoundingPoints());
    }

    /// <summary>
    /// A family's geometry placed by an instance's transform.
    /// </summary>
    public class GeometryInstance : GeometryObject
    {
        private readonly IList<GeometryObject> symbolGeometry;
        private readonly Transform transform;

        internal GeometryInstance(IList<GeometryObject> symbolGeometry, Transform transform)
        {
            this.symbolGeometry = symbolGeometry;
            this.transform = transform;
        }

        public GeometryElement GetInstanceGeometry() => new GeometryElement(symbolGeometry.Select(o => o.Transformed(transform)));

        internal override GeometryObject Transformed(Transform other) => new GeometryInstance(symbolGeometry, other.Multiply(transform));

        internal override IEnumerable<XYZ> BoundingPoints() => GetInstanceGeometry().BoundingPoints();
    }

    public class Options
    {
        /// <summary>
        /// Setting this changes nothing in this stub, whereas in Revit it makes the returned faces
        /// and edges carry references.
        /// </summary>
        public bool ComputeReferences { get; set; }
    }

    public class BoundingBoxXYZ
    {
        public XYZ Min { get; set; }

        public XYZ Max { get; set; }

        /// <summary>Maps Min and Max, given in the box's own coordinates, into the model.</summary>
        public Transform Transform { get; set; } = Transform.Identity;
    }

    /// <summary>
    /// A placement: a point maps to Origin + X * BasisX + Y * BasisY + Z * BasisZ.
    /// </summary>
    public class Transform
    {
        public static Transform Identity => new Transform();

        public XYZ Origin { get; set; } = XYZ.Zero;

        public XYZ BasisX { get; set; } = XYZ.BasisX;

        public XYZ BasisY { get; set; } = XYZ.BasisY;

        public XYZ BasisZ { get; set; } = XYZ.BasisZ;

        public static Transform CreateTranslation(XYZ vector) => new Transform { Origin = vector };

        public XYZ OfVector(XYZ vector) => BasisX * vector.X + BasisY * vector.Y + BasisZ * vector.Z;

        public XYZ OfPoint(XYZ point) => Origin + OfVector(point);

        /// <summary>The transform that applies the right one first, then this.</summary>
        public Transform Multiply(Transform right)
        {
            return new Transform { Origin = OfPoint(right.Origin), BasisX = OfVector(right.BasisX), BasisY = OfVector(right.BasisY), BasisZ = OfVector(right.BasisZ) };
        }
    }

    public static partial class ElementTransformUtils
    {
        public static void MoveElement(Document document, ElementId elementId, XYZ translation)
        {
            document.AssertModifiable();
            document.GetElement(elementId).Move(translation);
        }
    }
}
