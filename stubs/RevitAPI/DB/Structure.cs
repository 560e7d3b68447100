// Plain stand-in for Revit's API: the structural side of a model. Analytical members and panels,
// their association with physical elements, boundary conditions, loads with their load cases,
// family symbols with structural sections, materials with their structural assets, and named
// parameters. All are plain elements, saved with the document.
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Autodesk.Revit.DB.Structure;
using Autodesk.Revit.DB.Structure.StructuralSections;
using Newtonsoft.Json;

namespace Autodesk.Revit.DB
{
    public partial class Element
    {
        [JsonProperty(NullValueHandling = NullValueHandling.Ignore)]
        internal ElementId TypeElementId { get; set; }

        /// <summary>Stand-in only: parameters looked up by name (shared and project parameters).</summary>
        [JsonProperty(NullValueHandling = NullValueHandling.Ignore)]
        internal Dictionary<string, Parameter> NamedParameters { get; set; }

        public ElementId GetTypeId() => TypeElementId ?? ElementId.InvalidElementId;

        public Parameter LookupParameter(string name)
        {
            if (NamedParameters == null || !NamedParameters.TryGetValue(name, out Parameter parameter))
                return null;
            parameter.Element = this;
            return parameter;
        }
    }

    public partial class Parameter
    {
        [JsonProperty]
        private double number;

        [JsonProperty(NullValueHandling = NullValueHandling.Ignore)]
        private ForgeTypeId unit;

        public double AsDouble() => StorageType == StorageType.Double ? number : 0;

        public int AsInteger() => StorageType == StorageType.Integer ? (int)number : 0;

        public ForgeTypeId GetUnitTypeId() => unit;

        public bool Set(double value)
        {
            Element?.Document?.AssertModifiable();
            if (StorageType != StorageType.Double)
                return false;
            number = value;
            return true;
        }

        public bool Set(int value)
        {
            Element?.Document?.AssertModifiable();
            if (StorageType != StorageType.Integer)
                return false;
            number = value;
            return true;
        }

        /// <summary>
        /// Forwards the text unchanged to Set(string). Revit's SetValueString instead parses a
        /// formatted value with its unit, as shown in the user interface, into the stored number.
        /// </summary>
        public bool SetValueString(string value) => Set(value);
    }

    public partial class FamilyInstance
    {
        [JsonProperty]
        public StructuralType StructuralType { get; internal set; }

        [JsonProperty]
        public ElementId StructuralMaterialId { get; internal set; } = ElementId.InvalidElementId;

        [JsonIgnore]
        public FamilySymbol Symbol => Document.GetElement(GetTypeId()) as FamilySymbol;
    }

    public partial class FamilySymbol : ElementType
    {
        [JsonProperty]
        internal ElementId FamilyId { get; set; }

        [JsonProperty(NullValueHandling = NullValueHandling.Ignore)]
        internal StructuralSection StructuralSection { get; set; }

        [JsonIgnore]
        public Family Family => Document.GetElement(FamilyId) as Family;

        public StructuralSection GetStructuralSection() => StructuralSection;

        public void SetStructuralSection(StructuralSection structuralSection)
        {
            Document.AssertModifiable();
            StructuralSection = structuralSection;
        }
    }

    public partial class Family : Element
    {
        [JsonProperty]
        public string StructuralCodeName { get; internal set; } = "";

        [JsonProperty]
        public string StructuralFamilyNameKey { get; internal set; } = "";

        [JsonProperty]
        public StructuralSectionShape StructuralSectionShape { get; internal set; }
    }

    public partial class ReferencePoint : Element
    {
        [JsonProperty]
        public XYZ Position { get; internal set; }
    }

    public partial class Material : Element
    {
        [JsonProperty]
        public string MaterialClass { get; set; }

        [JsonProperty]
        public ElementId StructuralAssetId { get; internal set; } = ElementId.InvalidElementId;

        [JsonProperty]
        public string MaterialCategory { get; set; }

        [JsonProperty]
        public Color Color { get; set; }

        /// <summary>
        /// Neither an open transaction nor a unique name is checked here. Revit throws when the
        /// document is not modifiable or the name is already in use.
        /// </summary>
        public static ElementId Create(Document document, string name)
        {
            return document.AddElement(new Material { Name = name, CategoryId = BuiltInCategory.OST_Materials }).Id;
        }

        /// <summary>
        /// As with Create, there is no transaction or name check. MemberwiseClone is shallow, so
        /// the copy shares reference-typed values such as Color with the original.
        /// </summary>
        public Material Duplicate(string name)
        {
            Material copy = (Material)MemberwiseClone();
            copy.Name = name;
            return Document.AddElement(copy);
        }
    }

    public partial class Color
    {
        /// <summary>
        /// Red, Green and Blue are read-only here. Revit's Color also lets its components be set
        /// after construction.
        /// </summary>
        public Color(byte red, byte green, byte blue)
        {
            Red = red;
            Green = green;
            Blue = blue;
        }

        public byte Red { get; }
        public byte Green { get; }
        public byte Blue { get; }
    }

    public abstract partial class ElementFilter
    {
        internal abstract bool Passes(Element element);
    }

    public partial class ElementCategoryFilter : ElementFilter
    {
        private readonly BuiltInCategory category;

        public ElementCategoryFilter(BuiltInCategory category)
        {
            this.category = category;
        }

        internal override bool Passes(Element element) => element.CategoryId == category;
    }

    public partial class FilteredElementCollector
    {
        public FilteredElementCollector WherePasses(ElementFilter filter)
        {
            elements = elements.Where(filter.Passes);
            return this;
        }
    }

    public partial class FamilyParameter
    {
        public StorageType StorageType { get; internal set; }
    }

    /// <summary>A family type: values by family parameter.</summary>
    public partial class FamilyType
    {
        internal Dictionary<FamilyParameter, Parameter> Values { get; } = new Dictionary<FamilyParameter, Parameter>();

        public string AsValueString(FamilyParameter parameter) => Values.TryGetValue(parameter, out Parameter p) ? p.AsValueString() : null;

        public double? AsDouble(FamilyParameter parameter) => Values.TryGetValue(parameter, out Parameter p) ? p.AsDouble() : (double?)null;

        public int? AsInteger(FamilyParameter parameter) => Values.TryGetValue(parameter, out Parameter p) ? p.AsInteger() : (int?)null;

        public string AsString(FamilyParameter parameter) => Values.TryGetValue(parameter, out Parameter p) ? p.AsString() : null;

        /// <summary>
        /// Ignores the parameter and always gives InvalidElementId. Revit returns the element id
        /// that the family type stores for that parameter.
        /// </summary>
        public ElementId AsElementId(FamilyParameter parameter) => ElementId.InvalidElementId;
    }

    public partial class PropertySetElement : Element
    {
        [JsonProperty]
        internal StructuralAsset Asset { get; set; }

        public StructuralAsset GetStructuralAsset() => Asset;
    }

    /// <summary>Values in internal units: stresses kg/(ft·s²), density kg/ft³.</summary>
    public partial class StructuralAsset
    {
        public double Density { get; set; }
        public double MinimumTensileStrength { get; set; }
        public double MinimumYieldStress { get; set; }
        public XYZ PoissonRatio { get; set; }
        public XYZ YoungModulus { get; set; }
    }

    /// <summary>A closed chain of curves.</summary>
    [JsonObject(MemberSerialization.OptIn)]
    public partial class CurveLoop : IEnumerable<Curve>
    {
        [JsonProperty]
        private List<Curve> curves = new List<Curve>();

        /// <summary>
        /// Curves are added without a check. Revit throws when the added curve does not join the
        /// end of the previous one.
        /// </summary>
        public void Append(Curve curve) => curves.Add(curve);

        public CurveLoopIterator GetCurveLoopIterator() => new CurveLoopIterator(curves);

        public IEnumerator<Curve> GetEnumerator() => curves.GetEnumerator();

        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
    }

    public class CurveLoopIterator : IEnumerator<Curve>
    {
        private readonly IList<Curve> curves;
        private int position = -1;

        internal CurveLoopIterator(IList<Curve> curves)
        {
            this.curves = curves;
        }

        public Curve Current => curves[position];

        object IEnumerator.Current => Current;

        public bool MoveNext() => ++position < curves.Count;

        public void Reset() => position = -1;

        public void Dispose()
        {
        }
    }
}

namespace Autodesk.Revit.DB.Structure
{
    public enum StructuralType
    {
        NonStructural,
        Beam,
        Brace,
        Column,
        Footing,
        UnknownFraming
    }

    public enum BoundaryConditionsType
    {
        Point,
        Line,
        Area
    }

    public partial class AnalyticalElement : Element
    {
        [JsonProperty(NullValueHandling = NullValueHandling.Ignore)]
        internal Curve Curve { get; set; }

        /// <summary>Stand-in only: the physical element this one is associated with.</summary>
        [JsonProperty(NullValueHandling = NullValueHandling.Ignore)]
        internal ElementId PhysicalElementId { get; set; }

        public Curve GetCurve() => Curve;
    }

    public partial class AnalyticalMember : AnalyticalElement
    {
        [JsonProperty(NullValueHandling = NullValueHandling.Ignore)]
        internal List<ReleaseConditions> Releases { get; set; }

        /// <summary>One entry per end: start, then end.</summary>
        public IList<ReleaseConditions> GetReleaseConditions() => Releases ?? new List<ReleaseConditions>();
    }

    public partial class AnalyticalPanel : AnalyticalElement
    {
    }

    /// <summary>True where the end is released.</summary>
    public partial class ReleaseConditions
    {
        public bool Fx { get; set; }
        public bool Fy { get; set; }
        public bool Fz { get; set; }
        public bool Mx { get; set; }
        public bool My { get; set; }
        public bool Mz { get; set; }
    }

    public partial class AnalyticalToPhysicalAssociationManager
    {
        private readonly Document document;

        private AnalyticalToPhysicalAssociationManager(Document document)
        {
            this.document = document;
        }

        public static AnalyticalToPhysicalAssociationManager GetAnalyticalToPhysicalAssociationManager(Document document)
        {
            return new AnalyticalToPhysicalAssociationManager(document);
        }

        public void AddAssociation(ElementId analyticalElementId, ElementId physicalElementId)
        {
            document.AssertModifiable();
            ((AnalyticalElement)document.GetElement(analyticalElementId)).PhysicalElementId = physicalElementId;
        }

        /// <summary>The element associated with the given analytical or physical element, or InvalidElementId.</summary>
        public ElementId GetAssociatedElementId(ElementId elementId)
        {
            if (document.GetElement(elementId) is AnalyticalElement analytical)
                return analytical.PhysicalElementId ?? ElementId.InvalidElementId;
            return new FilteredElementCollector(document).OfClass(typeof(AnalyticalElement)).Cast<AnalyticalElement>()
                .FirstOrDefault(a => a.PhysicalElementId == elementId)?.Id ?? ElementId.InvalidElementId;
        }
    }

    public partial class BoundaryConditions : Element
    {
        [JsonProperty]
        internal BoundaryConditionsType Type { get; set; }

        [JsonProperty]
        public XYZ Point { get; internal set; }

        public BoundaryConditionsType GetBoundaryConditionsType() => Type;
    }

    public partial class LoadCase : Element
    {
    }

    public partial class LoadBase : Element
    {
        [JsonProperty]
        internal ElementId LoadCaseId { get; set; }

        [JsonIgnore]
        public LoadCase LoadCase => Document.GetElement(LoadCaseId) as LoadCase;

        [JsonIgnore]
        public string LoadCaseName => LoadCase?.Name;
    }

    public partial class PointLoad : LoadBase
    {
        [JsonProperty]
        public XYZ Point { get; internal set; }

        [JsonProperty]
        public XYZ ForceVector { get; internal set; }

        [JsonProperty]
        public XYZ MomentVector { get; internal set; }
    }

    public partial class LineLoad : LoadBase
    {
        [JsonProperty]
        public XYZ StartPoint { get; internal set; }

        [JsonProperty]
        public XYZ EndPoint { get; internal set; }

        [JsonProperty]
        public XYZ ForceVector1 { get; internal set; }

        [JsonProperty]
        public XYZ ForceVector2 { get; internal set; }
    }

    public partial class AreaLoad : LoadBase
    {
        [JsonProperty]
        internal List<CurveLoop> Loops { get; set; }

        [JsonProperty]
        public XYZ ForceVector1 { get; internal set; }

        public IList<CurveLoop> GetLoops() => Loops;
    }
}

namespace Autodesk.Revit.DB.Structure.StructuralSections
{
    public enum StructuralSectionGeneralShape
    {
        NotDefined,
        GeneralI,
        GeneralT,
        GeneralH,
        GeneralR,
        GeneralF,
        GeneralS,
        GeneralW,
        GeneralU,
        GeneralC,
        GeneralLA,
        GeneralCEx,
        GeneralLZ
    }

    public enum StructuralSectionShape
    {
        NotDefined,
        IWideFlange,
        RectangleParameterized,
        PipeStandard,
        RectangularBar,
        RoundBar
    }

    /// <summary>Values in internal units (feet and their powers).</summary>
    public partial class StructuralSection
    {
        public double MomentOfInertiaStrongAxis { get; set; }
        public double MomentOfInertiaWeakAxis { get; set; }
        public double SectionArea { get; set; }
        public double TorsionalMomentOfInertia { get; set; }
        public StructuralSectionGeneralShape StructuralSectionGeneralShape { get; set; }
        public StructuralSectionShape StructuralSectionShape { get; set; }
        public string StructuralSectionShapeName { get; set; }
    }

    public partial class StructuralSectionGeneralI : StructuralSection
    {
        public double Width { get; set; }
        public double Height { get; set; }
        public double FlangeThickness { get; set; }
        public double WebThickness { get; set; }
    }

    public partial class StructuralSectionRectangularBar : StructuralSection
    {
        public double Width { get; set; }
        public double Height { get; set; }
    }

    public partial class StructuralSectionGeneralR : StructuralSection
    {
        public double Diameter { get; set; }
        public double WallNominalThickness { get; set; }
    }
}

namespace Autodesk.Revit.DB
{
    public abstract partial class Curve
    {
        /// <summary>
        /// Always builds a straight line between the swapped end points, so an arc or other curve
        /// loses its shape. Revit reverses the curve as its own kind.
        /// </summary>
        public Curve CreateReversed() => Line.CreateBound(GetEndPoint(1), GetEndPoint(0));
    }

    public partial class Line
    {
        public XYZ Origin => GetEndPoint(0);
    }
}

namespace Autodesk.Revit.ApplicationServices
{
    public partial class Application
    {
        public Creation.Application Create { get; } = new Creation.Application();
    }
}

namespace Autodesk.Revit.Creation
{
    public partial class Application
    {
        public DB.Options NewGeometryOptions() => new DB.Options();
    }
}
