// Plain stand-in for Revit's API: family documents. A family document holds reference planes,
// levels, views, extrusions and sweeps like any document; its owner family keeps the family's
// category, parameters and types. The project and family templates are such documents saved as
// JSON files. Loading a family file into a project adds the family and one symbol per type.
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Newtonsoft.Json;

namespace Autodesk.Revit.DB
{
    public enum SetComparisonResult
    {
        Disjoint,
        Overlap,
        Subset,
        Superset,
        Equal
    }

    public enum ProfilePlaneLocation
    {
        Start,
        Middle,
        End
    }

    public partial class Document
    {
        public FamilyManager FamilyManager => IsFamilyDocument ? new FamilyManager(OwnerFamily) : null;

        public Creation.FamilyItemFactory FamilyCreate => IsFamilyDocument ? new Creation.FamilyItemFactory(this) : null;

        /// <summary>Stand-in only: a document made from a template has no path until it is saved.</summary>
        internal void MakeUntitled()
        {
            PathName = "";
        }

        public Family OwnerFamily => IsFamilyDocument ? Elements.OfType<Family>().FirstOrDefault() : null;

        public void SaveAs(string path, SaveAsOptions options)
        {
            if (!options.OverwriteExistingFile && File.Exists(path))
                throw new InvalidOperationException("The file already exists.");
            SaveAs(path);
        }

        /// <summary>
        /// Adds the family saved at the path with its symbols; false when a family of that name is
        /// already loaded.
        /// </summary>
        public bool LoadFamily(string filename, out Family family)
        {
            AssertModifiable();
            family = null;
            Document source = Read(Application, Path.GetFullPath(filename));
            string name = Path.GetFileNameWithoutExtension(filename);
            if (Elements.OfType<Family>().Any(f => f.Name == name))
                return false;
            Family owner = source.OwnerFamily;
            // Every symbol gets this one list: the curves of all forms in the file, voids
            // included, with nothing changed per type. In Revit, each type's geometry follows its
            // own parameter values.
            List<GeometryObject> geometry = source.Elements.Where(e => e is GenericForm).SelectMany(e => e.Geometry ?? new List<GeometryObject>()).ToList();
            family = AddElement(new Family { CategoryId = owner?.CategoryId, Parameters = owner?.Parameters, FamilyParameters = owner?.FamilyParameters ?? new List<FamilyParameter>() });
            family.Name = name;
            List<string> typeNames = (owner?.Types ?? new List<FamilyType>()).Select(t => t.Name).ToList();
            if (typeNames.Count == 0)
                typeNames.Add(name);
            foreach (string typeName in typeNames)
            {
                FamilySymbol symbol = AddElement(new FamilySymbol { CategoryId = owner?.CategoryId, Geometry = geometry, FamilyId = family.Id });
                symbol.Name = typeName;
            }
            return true;
        }
    }

    public partial class Family
    {
        [JsonProperty]
        internal List<FamilyParameter> FamilyParameters { get; set; } = new List<FamilyParameter>();

        [JsonProperty]
        internal List<FamilyType> Types { get; set; } = new List<FamilyType>();

        [JsonIgnore]
        public Category FamilyCategory
        {
            get => Category;
            set
            {
                Document.AssertModifiable();
                CategoryId = value.BuiltInCategory;
            }
        }

        public ISet<ElementId> GetFamilySymbolIds()
        {
            return new HashSet<ElementId>(new FilteredElementCollector(Document).OfClass(typeof(FamilySymbol)).Cast<FamilySymbol>().Where(s => s.FamilyId == Id).Select(s => s.Id));
        }
    }

    public class FamilyManager
    {
        private readonly Family family;

        internal FamilyManager(Family family)
        {
            this.family = family;
        }

        public FamilyParameterSet Parameters => new FamilyParameterSet(family.FamilyParameters);

        /// <summary>
        /// This is always the first type in the list, and there is no setter; in Revit the current
        /// type can be set, and NewType makes the new type current.
        /// </summary>
        public FamilyType CurrentType => family.Types.FirstOrDefault();

        public FamilyParameter get_Parameter(string name) => family.FamilyParameters.FirstOrDefault(p => p.Definition.Name == name);

        /// <summary>
        /// The group and spec arguments are ignored and every parameter stores a double, whereas in
        /// Revit the spec decides the storage type, such as text giving a string.
        /// </summary>
        public FamilyParameter AddParameter(string parameterName, ForgeTypeId groupTypeId, ForgeTypeId specTypeId, bool isInstance)
        {
            family.Document.AssertModifiable();
            if (get_Parameter(parameterName) != null)
                throw new ArgumentException("A parameter with this name already exists in the family.");
            FamilyParameter parameter = new FamilyParameter { Definition = new Definition { Name = parameterName }, IsInstance = isInstance, StorageType = StorageType.Double };
            family.FamilyParameters.Add(parameter);
            return parameter;
        }

        /// <summary>
        /// Two types may share a name here, and the new type does not become current; Revit rejects
        /// a name already in use and makes the new type current.
        /// </summary>
        public FamilyType NewType(string typeName)
        {
            family.Document.AssertModifiable();
            FamilyType type = new FamilyType { Name = typeName };
            foreach (KeyValuePair<FamilyParameter, Parameter> value in CurrentType?.Values ?? new Dictionary<FamilyParameter, Parameter>())
                type.Values[value.Key] = value.Value;
            family.Types.Add(type);
            return type;
        }

        /// <summary>Sets the value in the current type; a family with no type yet gets one named after nothing.</summary>
        public void Set(FamilyParameter familyParameter, double value)
        {
            family.Document.AssertModifiable();
            if (CurrentType == null)
                family.Types.Add(new FamilyType { Name = "" });
            // The value is written into every type, not only into the current one as Revit's Set
            // does.
            foreach (FamilyType type in family.Types)
            {
                Parameter parameter = new Parameter(StorageType.Double);
                parameter.Set(value);
                type.Values[familyParameter] = parameter;
            }
        }
    }

    public class Definition
    {
        [JsonProperty]
        public string Name { get; internal set; }
    }

    public partial class FamilyParameter
    {
        [JsonProperty]
        public Definition Definition { get; internal set; }

        [JsonProperty]
        public bool IsInstance { get; internal set; }
    }

    public class FamilyParameterSet : IEnumerable
    {
        private readonly List<FamilyParameter> parameters;

        internal FamilyParameterSet(List<FamilyParameter> parameters)
        {
            this.parameters = parameters;
        }

        public int Size => parameters.Count;

        public IEnumerator GetEnumerator() => parameters.GetEnumerator();
    }

    public partial class FamilyType
    {
        [JsonProperty]
        public string Name { get; internal set; }
    }

    public static class GroupTypeId
    {
        public static ForgeTypeId Geometry => new ForgeTypeId("autodesk.parameter.group:geometry", 1);

        public static ForgeTypeId Data => new ForgeTypeId("autodesk.parameter.group:data", 1);
    }

    public class SaveAsOptions : IDisposable
    {
        public bool OverwriteExistingFile { get; set; }

        public void Dispose()
        {
        }
    }

    public class Plane
    {
        private Plane(XYZ normal, XYZ origin)
        {
            Normal = normal.Normalize();
            Origin = origin;
        }

        public XYZ Normal { get; }

        public XYZ Origin { get; }

        public static Plane CreateByNormalAndOrigin(XYZ normal, XYZ origin) => new Plane(normal, origin);
    }

    public class SketchPlane : Element
    {
        [JsonProperty]
        internal XYZ Origin { get; set; }

        [JsonProperty]
        internal XYZ Normal { get; set; }

        public Plane GetPlane() => Plane.CreateByNormalAndOrigin(Normal, Origin);

        public static SketchPlane Create(Document document, Plane plane)
        {
            return document.AddElement(new SketchPlane { Origin = plane.Origin, Normal = plane.Normal });
        }

        /// <summary>The sketch plane of a level: horizontal at the level's elevation.</summary>
        public static SketchPlane Create(Document document, ElementId levelId)
        {
            Level level = (Level)document.GetElement(levelId);
            return document.AddElement(new SketchPlane { Origin = new XYZ(0, 0, level.Elevation), Normal = XYZ.BasisZ });
        }
    }

    /// <summary>
    /// A reference plane through the line from its bubble end to its free end, spanned with its cut
    /// vector.
    /// </summary>
    public class ReferencePlane : Element
    {
        private XYZ bubbleEnd;
        private XYZ freeEnd;

        [JsonProperty]
        public XYZ BubbleEnd
        {
            get => bubbleEnd;
            set
            {
                Document?.AssertModifiable();
                bubbleEnd = value;
            }
        }

        [JsonProperty]
        public XYZ FreeEnd
        {
            get => freeEnd;
            set
            {
                Document?.AssertModifiable();
                freeEnd = value;
            }
        }

        [JsonProperty]
        internal XYZ CutVector { get; set; }

        public XYZ Direction => (FreeEnd - BubbleEnd).Normalize();

        public Plane GetPlane() => Plane.CreateByNormalAndOrigin(Direction.CrossProduct(CutVector), BubbleEnd);

        public Reference GetReference() => new Reference(this);
    }

    public partial class Level
    {
        [JsonProperty]
        public double Elevation { get; internal set; }

        public Reference GetPlaneReference() => new Reference(this);

        public static Level Create(Document document, double elevation)
        {
            Level level = document.AddElement(new Level { Elevation = elevation, CategoryId = BuiltInCategory.OST_Levels });
            level.Name = "Level " + level.Id;
            return level;
        }
    }

    /// <summary>A circular arc through three points.</summary>
    public class Arc : Curve
    {
        [JsonProperty]
        private XYZ center;

        [JsonProperty]
        private XYZ xAxis;

        [JsonProperty]
        private XYZ yAxis;

        [JsonProperty]
        private double radius;

        [JsonProperty]
        private double angle;

        private Arc()
        {
        }

        public static Arc Create(XYZ end0, XYZ end1, XYZ pointOnArc)
        {
            // The centre is where the perpendicular bisectors of two chords meet in the arc's plane.
            XYZ a = end0 - pointOnArc;
            XYZ b = end1 - pointOnArc;
            XYZ n = a.CrossProduct(b);
            XYZ center = pointOnArc + (b * a.DotProduct(a) - a * b.DotProduct(b)).CrossProduct(n) / (2 * n.DotProduct(n));
            XYZ x = (end0 - center).Normalize();
            XYZ y = n.Normalize().CrossProduct(x).Negate();
            Arc arc = new Arc { center = center, xAxis = x, yAxis = y, radius = end0.DistanceTo(center) };
            arc.angle = arc.AngleOf(end1);
            if (arc.AngleOf(pointOnArc) > arc.angle)
            {
                arc.yAxis = y.Negate();
                arc.angle = arc.AngleOf(end1);
            }
            return arc;
        }

        private double AngleOf(XYZ point)
        {
            double t = Math.Atan2((point - center).DotProduct(yAxis), (point - center).DotProduct(xAxis));
            return t < 0 ? t + 2 * Math.PI : t;
        }

        public override double Length => radius * angle;

        public override XYZ GetEndPoint(int index)
        {
            if (index != 0 && index != 1)
                throw new ArgumentOutOfRangeException(nameof(index));
            return Evaluate(index, true);
        }

        public override XYZ Evaluate(double parameter, bool normalized)
        {
            // A raw parameter is taken as a length along the arc; in Revit an arc's raw parameter
            // is an angle in radians.
            double t = (normalized ? parameter : parameter / Length) * angle;
            return center + xAxis * (radius * Math.Cos(t)) + yAxis * (radius * Math.Sin(t));
        }

        internal override GeometryObject Transformed(Transform transform)
        {
            return new Arc { center = transform.OfPoint(center), xAxis = transform.OfVector(xAxis), yAxis = transform.OfVector(yAxis), radius = radius, angle = angle };
        }

        internal override IEnumerable<XYZ> BoundingPoints() => Enumerable.Range(0, 9).Select(i => Evaluate(i / 8.0, true));
    }

    public class ViewPlan : View
    {
    }

    public class Dimension : Element
    {
        [JsonProperty]
        internal List<ElementId> References { get; set; }

        [JsonProperty]
        internal string Label { get; set; }

        public FamilyParameter FamilyLabel
        {
            set
            {
                Document.AssertModifiable();
                Label = value?.Definition.Name;
            }
        }
    }

    /// <summary>A solid form of a family document; its geometry is one extruded solid.</summary>
    public abstract class GenericForm : Element
    {
        [JsonProperty]
        public bool IsSolid { get; internal set; }

        [JsonProperty]
        public ElementId OwnerViewId { get; internal set; } = ElementId.InvalidElementId;
    }

    public class Extrusion : GenericForm
    {
    }

    public class Sweep : GenericForm
    {
    }

    public class SweepProfile
    {
        internal SweepProfile(CurveArrArray loops)
        {
            Loops = loops;
        }

        internal CurveArrArray Loops { get; }
    }

    public class CurveArray : IEnumerable
    {
        private readonly List<Curve> curves = new List<Curve>();

        public int Size => curves.Count;

        public void Append(Curve curve) => curves.Add(curve);

        public IEnumerator GetEnumerator() => curves.GetEnumerator();

        /// <summary>Stand-in only: the corners of the loop, with arcs walked in short steps.</summary>
        internal List<XYZ> Corners()
        {
            List<XYZ> corners = new List<XYZ>();
            foreach (Curve curve in curves)
            {
                int steps = curve is Arc ? 8 : 1;
                for (int i = 0; i < steps; i++)
                    corners.Add(curve.Evaluate((double)i / steps, true));
            }
            return corners;
        }
    }

    public class CurveArrArray : IEnumerable
    {
        private readonly List<CurveArray> arrays = new List<CurveArray>();

        public int Size => arrays.Count;

        public void Append(CurveArray curveArray) => arrays.Add(curveArray);

        public IEnumerator GetEnumerator() => arrays.GetEnumerator();
    }

    public class ReferenceArray : IEnumerable
    {
        private readonly List<Reference> references = new List<Reference>();

        public int Size => references.Count;

        public void Append(Reference reference) => references.Add(reference);

        public IEnumerator GetEnumerator() => references.GetEnumerator();
    }

    public class ElementArray : IEnumerable
    {
        private readonly List<Element> elements = new List<Element>();

        public int Size => elements.Count;

        public void Append(Element element) => elements.Add(element);

        public IEnumerator GetEnumerator() => elements.GetEnumerator();
    }

    public class ElementClassFilter : ElementFilter
    {
        private readonly Type type;

        public ElementClassFilter(Type type)
        {
            this.type = type;
        }

        internal override bool Passes(Element element) => type.IsInstanceOfType(element);
    }

    public partial class Category
    {
        public BuiltInCategory BuiltInCategory => Names.First(n => n.Value == Name).Key;

        public static Category GetCategory(Document document, ElementId categoryId) => new Category((BuiltInCategory)categoryId.IntegerValue);
    }

    public partial class Reference
    {
        internal Reference()
        {
        }
    }

    public abstract partial class Face
    {
        /// <summary>
        /// This is a fresh reference tied to no element or face, unlike Revit, whose face reference
        /// identifies that face.
        /// </summary>
        public Reference Reference => new Reference();

        public abstract SetComparisonResult Intersect(Curve curve);
    }

    public partial class PlanarFace
    {
        /// <summary>Subset when the curve lies in the face's plane, Overlap when it crosses it.</summary>
        public override SetComparisonResult Intersect(Curve curve)
        {
            // The test is against the face's unbounded plane, so a curve that crosses the plane
            // outside the face's edges still gives Overlap; a Revit face is bounded by its edges.
            double a = (curve.GetEndPoint(0) - Origin).DotProduct(FaceNormal);
            double b = (curve.GetEndPoint(1) - Origin).DotProduct(FaceNormal);
            if (Math.Abs(a) < 1e-9 && Math.Abs(b) < 1e-9)
                return SetComparisonResult.Subset;
            return a * b <= 0 ? SetComparisonResult.Overlap : SetComparisonResult.Disjoint;
        }
    }
}

namespace Autodesk.Revit.ApplicationServices
{
    using Autodesk.Revit.DB;

    public partial class Application
    {
        /// <summary>A new family document made from a family template file.</summary>
        public Document NewFamilyDocument(string templateFileName)
        {
            Document document = Document.Read(this, Path.GetFullPath(templateFileName));
            document.IsFamilyDocument = true;
            document.MakeUntitled();
            documents.Add(document);
            return document;
        }
    }
}

namespace Autodesk.Revit.Creation
{
    using Autodesk.Revit.DB;

    public partial class Application
    {
        public CurveArray NewCurveArray() => new CurveArray();

        public CurveArrArray NewCurveArrArray() => new CurveArrArray();

        public SweepProfile NewCurveLoopsProfile(CurveArrArray profile) => new SweepProfile(profile);
    }

    public abstract class ItemFactoryBase
    {
        internal ItemFactoryBase(DB.Document document)
        {
            Document = document;
        }

        internal DB.Document Document { get; }

        public ReferencePlane NewReferencePlane(XYZ bubbleEnd, XYZ freeEnd, XYZ cutVec, View pView)
        {
            return Document.AddElement(new ReferencePlane { BubbleEnd = bubbleEnd, FreeEnd = freeEnd, CutVector = cutVec });
        }

        public Dimension NewDimension(View view, Line line, ReferenceArray references)
        {
            // The view and the line are ignored, and only the referenced elements' ids are kept,
            // so two references to different faces of one element look alike here.
            return Document.AddElement(new Dimension { References = references.Cast<Reference>().Select(r => r.ElementId).ToList() });
        }

        public Dimension NewAlignment(View view, Reference reference1, Reference reference2)
        {
            // The view is ignored, and only the two references' element ids are kept.
            return Document.AddElement(new Dimension { References = new List<ElementId> { reference1.ElementId, reference2.ElementId } });
        }
    }

    public class FamilyItemFactory : ItemFactoryBase
    {
        internal FamilyItemFactory(DB.Document document) : base(document)
        {
        }

        /// <summary>Each loop of the profile, in the sketch plane, extruded along its normal.</summary>
        public Extrusion NewExtrusion(bool isSolid, CurveArrArray profile, SketchPlane sketchPlane, double end)
        {
            return AddForm(new Extrusion(), isSolid, profile, sketchPlane.Normal * end);
        }

        /// <summary>The profile swept along a straight path; the profile is drawn across the path's start.</summary>
        public Sweep NewSweep(bool isSolid, CurveArray path, SketchPlane pathPlane, SweepProfile profile, int profileLocationCurveIndex, ProfilePlaneLocation profilePlaneLocation)
        {
            // Only the path curve at the given index is used, as a straight segment from its start
            // point to its end point, and the profile plane location is ignored; Revit sweeps
            // along the whole path with the profile at the chosen location.
            Curve along = path.Cast<Curve>().ElementAt(profileLocationCurveIndex);
            XYZ start = along.GetEndPoint(0);
            XYZ direction = along.GetEndPoint(1) - start;
            // The profile's x and y axes are turned so that its z axis runs along the path.
            XYZ z = direction.Normalize();
            XYZ x = Math.Abs(z.Z) > 0.9 ? XYZ.BasisX : XYZ.BasisZ.CrossProduct(z).Normalize();
            Transform place = new Transform { Origin = start, BasisX = x, BasisY = z.CrossProduct(x), BasisZ = z };
            CurveArrArray placed = new CurveArrArray();
            foreach (CurveArray loop in profile.Loops)
            {
                CurveArray moved = new CurveArray();
                List<XYZ> corners = loop.Corners().Select(place.OfPoint).ToList();
                for (int i = 0; i < corners.Count; i++)
                    moved.Append(Line.CreateBound(corners[i], corners[(i + 1) % corners.Count]));
                placed.Append(moved);
            }
            return AddForm(new Sweep(), isSolid, placed, direction);
        }

        private T AddForm<T>(T form, bool isSolid, CurveArrArray profile, XYZ extrusion) where T : GenericForm
        {
            form.IsSolid = isSolid;
            // Arcs become eight chords, and void forms get the same solids as solid ones; Revit
            // keeps true arcs, and its voids cut other solids.
            form.Geometry = profile.Cast<CurveArray>().Select(loop =>
            {
                List<XYZ> corners = loop.Corners();
                return (GeometryObject)new Solid(corners.Select((c, i) => (Curve)Line.CreateBound(c, corners[(i + 1) % corners.Count])), extrusion);
            }).ToList();
            return Document.AddElement(form);
        }
    }
}
