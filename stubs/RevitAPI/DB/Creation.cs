// Plain stand-in for Revit's API: what the import creates in a project document (levels, grids,
// walls, floors, family instances, analytical members and panels, boundary conditions, loads). Each
// is an element like any other; it keeps what it was created with so the export and the host can
// read it back. Walls and floors get prism geometry from their outline and their type's layers.
using System;
using System.Collections.Generic;
using System.Linq;
using Autodesk.Revit.DB.Structure;
using Newtonsoft.Json;

namespace Autodesk.Revit.DB
{
    /// <summary>
    /// New elements go into the document through AddElement and keep the arguments set on them
    /// here. Family instances take their symbol's geometry and category plus a placement transform,
    /// while walls and floors build prisms on request from their stored curves and their type's
    /// layers. Hosted line loads reach a curve through the analytical association manager, point
    /// supports need a reference that carries an end point, and a transaction group restores the
    /// document from a snapshot taken at Start.
    /// </summary>
    public enum ElementTypeGroup
    {
        WallType,
        FloorType,
        TextNoteType
    }

    public enum ViewFamily
    {
        ThreeDimensional,
        FloorPlan
    }

    public partial class Document
    {
        public Creation.Document Create => new Creation.Document(this);

        public void SetUnits(Units units)
        {
            AssertModifiable();
            DisplayUnitSystem = units.UnitSystem;
        }

        public ElementId GetDefaultElementTypeId(ElementTypeGroup typeGroup)
        {
            Type type = typeGroup == ElementTypeGroup.WallType ? typeof(WallType) : typeGroup == ElementTypeGroup.TextNoteType ? typeof(TextNoteType) : typeof(FloorType);
            // Revit returns the default type the document has set for the group. This stub takes
            // the first element of the matching class, and every group except WallType and
            // TextNoteType looks for a FloorType.
            return Elements.FirstOrDefault(type.IsInstanceOfType)?.Id ?? ElementId.InvalidElementId;
        }
    }

    public partial class Element
    {
        [JsonProperty(NullValueHandling = NullValueHandling.Ignore)]
        internal ElementId LevelElementId { get; set; }

        [JsonIgnore]
        public ElementId LevelId => LevelElementId ?? ElementId.InvalidElementId;
    }

    public partial class Parameter
    {
        /// <summary>Stand-in parameters can all be written.</summary>
        public bool IsReadOnly => false;

        /// <summary>Setting an instance's structural material parameter changes its structural material.</summary>
        public bool Set(ElementId value)
        {
            Element?.Document?.AssertModifiable();
            if (StorageType != StorageType.ElementId)
                return false;
            elementId = value;
            if (Element is FamilyInstance instance && instance.get_Parameter(BuiltInParameter.STRUCTURAL_MATERIAL_PARAM) == this)
                instance.StructuralMaterialId = value;
            return true;
        }

        internal static Dictionary<BuiltInParameter, Parameter> Of(StorageType storageType, params BuiltInParameter[] parameterIds)
        {
            return parameterIds.ToDictionary(p => p, p => new Parameter(storageType));
        }
    }

    public partial class Category
    {
        public Material Material { get; set; }
    }

    public static partial class SpecTypeId
    {
        public static ForgeTypeId Length { get; } = new ForgeTypeId("autodesk.spec.aec:length", 1);
    }

    public partial class Reference
    {
        /// <summary>Stand-in only: the point a reference to an end of a curve stands for.</summary>
        internal XYZ GlobalPoint { get; set; }
    }

    public partial class FamilySymbol
    {
        [JsonProperty]
        public bool IsActive { get; internal set; }

        [JsonIgnore]
        public string FamilyName => Family?.Name;

        public void Activate()
        {
            Document.AssertModifiable();
            IsActive = true;
        }
    }

    public partial class Line
    {
        /// <summary>Stand-in only: a line through the origin along the direction, one direction long.</summary>
        public static Line CreateUnbound(XYZ origin, XYZ direction) => CreateBound(origin, origin + direction);
    }

    public class CompoundStructureLayer
    {
        internal CompoundStructureLayer(double width, ElementId materialId)
        {
            Width = width;
            MaterialId = materialId;
        }

        public double Width { get; }

        public ElementId MaterialId { get; }
    }

    public partial class CompoundStructure
    {
        [JsonProperty]
        internal List<double> LayerWidths { get; set; } = new List<double>();

        /// <summary>
        /// This is fixed at 0 whatever the layers are, whereas Revit gives the position of the
        /// structure's first core layer.
        /// </summary>
        public int GetFirstCoreLayerIndex() => 0;

        public IList<CompoundStructureLayer> GetLayers() => LayerWidths.Select((w, i) => new CompoundStructureLayer(w, GetMaterialId(i))).ToList();

        public void SetLayerWidth(int layerIdx, double width) => LayerWidths[layerIdx] = width;

        internal double Width => LayerWidths.Sum();
    }

    public partial class HostObjAttributes
    {
        public void SetCompoundStructure(CompoundStructure structure)
        {
            Document.AssertModifiable();
            Structure = structure;
            if (this is WallType wallType)
                wallType.Width = structure.Width;
        }
    }

    public partial class Wall
    {
        [JsonProperty]
        internal Curve Curve { get; set; }

        [JsonProperty]
        internal double Height { get; set; }

        [JsonProperty]
        internal double BaseOffset { get; set; }

        public static Wall Create(Document document, Curve curve, ElementId wallTypeId, ElementId levelId, double height, double offset, bool flip, bool structural)
        {
            // The flip and structural arguments are not kept, unlike Revit, which uses them for
            // the wall's orientation and its structural use.
            return document.AddElement(new Wall { Curve = curve, TypeElementId = wallTypeId, LevelElementId = levelId, Height = height, BaseOffset = offset });
        }

        /// <summary>The footprint, as wide as the wall type, raised by the height from the level plus the offset.</summary>
        public override GeometryElement get_Geometry(Options options)
        {
            if (Curve == null)
                return base.get_Geometry(options);
            XYZ start = Curve.GetEndPoint(0);
            XYZ end = Curve.GetEndPoint(1);
            // Only the curve's end points are used, so an arc wall becomes a straight box. For a
            // wall from (0,0,0) to (10,0,0) with a type 1 wide, side is (0,-0.5,0); with a level
            // elevation of 3 and a base offset of 1, up is (0,0,4).
            XYZ side = (end - start).CrossProduct(XYZ.BasisZ).Normalize() * ((WallType?.Width ?? 0) / 2);
            XYZ up = new XYZ(0, 0, ((Document.GetElement(LevelId) as Level)?.Elevation ?? 0) + BaseOffset - start.Z);
            List<XYZ> corners = new List<XYZ> { start + side + up, end + side + up, end - side + up, start - side + up };
            return new GeometryElement(new GeometryObject[] { Prism(corners, new XYZ(0, 0, Height)) });
        }

        internal static Solid Prism(List<XYZ> corners, XYZ extrusion)
        {
            return new Solid(corners.Select((c, i) => (Curve)Line.CreateBound(c, corners[(i + 1) % corners.Count])), extrusion);
        }
    }

    public partial class Floor
    {
        [JsonProperty]
        internal List<CurveLoop> Profile { get; set; }

        public static ElementId GetDefaultFloorType(Document document, bool isFoundation)
        {
            // isFoundation is ignored and the same default type comes back either way, whereas
            // Revit gives the default foundation slab type for true.
            return document.GetDefaultElementTypeId(ElementTypeGroup.FloorType);
        }

        /// <summary>The slope arrow and slope are not kept: the stand-in's floors are flat.</summary>
        public static Floor Create(Document document, IList<CurveLoop> profile, ElementId floorTypeId, ElementId levelId, bool isStructural, Line slopeArrow, double slope)
        {
            return document.AddElement(new Floor { Profile = profile.ToList(), TypeElementId = floorTypeId, LevelElementId = levelId });
        }

        /// <summary>Each loop extruded down by the floor type's thickness.</summary>
        public override GeometryElement get_Geometry(Options options)
        {
            if (Profile == null)
                return base.get_Geometry(options);
            XYZ down = new XYZ(0, 0, -(FloorType?.GetCompoundStructure()?.Width ?? 0));
            // Each loop's corners are the start points of its curves, so arcs become straight
            // sides.
            return new GeometryElement(Profile.Select(loop => (GeometryObject)Wall.Prism(loop.Select(c => c.GetEndPoint(0)).ToList(), down)));
        }
    }

    public class Grid : Element
    {
        [JsonProperty]
        public Curve Curve { get; internal set; }

        public static Grid Create(Document document, Line line)
        {
            return document.AddElement(new Grid { Curve = line, Parameters = Parameter.Of(StorageType.ElementId, BuiltInParameter.DATUM_VOLUME_OF_INTEREST) });
        }
    }

    public class ViewFamilyType : ElementType
    {
        [JsonProperty]
        public ViewFamily ViewFamily { get; internal set; }
    }

    public partial class View
    {
        public bool CropBoxVisible { get; set; }

        public BoundingBoxXYZ CropBox { get; set; }
    }

    public partial class View3D
    {
        public static View3D CreateIsometric(Document document, ElementId viewFamilyTypeId)
        {
            return document.AddElement(new View3D());
        }
    }

    /// <summary>Transactions run inside it; RollBack restores the document as it was at Start.</summary>
    public class TransactionGroup : IDisposable
    {
        private readonly Document document;
        private string snapshot;

        public TransactionGroup(Document document)
        {
            this.document = document;
        }

        public TransactionStatus Start(string name)
        {
            snapshot = document.Snapshot();
            return TransactionStatus.Started;
        }

        public TransactionStatus RollBack()
        {
            document.Restore(snapshot);
            return TransactionStatus.RolledBack;
        }

        /// <summary>
        /// There is no undo history to merge into one step, so this only reports success, and the
        /// changes stay.
        /// </summary>
        public TransactionStatus Assimilate() => TransactionStatus.Committed;

        /// <summary>
        /// Revit rolls back a group that is still open when it is disposed; here disposing does
        /// nothing, so its changes stay.
        /// </summary>
        public void Dispose()
        {
        }
    }

    public partial class FilteredElementCollector
    {
        /// <summary>The stand-in draws nothing, so every element counts as visible in every view.</summary>
        public FilteredElementCollector(Document document, ElementId viewId) : this(document)
        {
        }

        public FilteredElementCollector Excluding(ICollection<ElementId> idsToExclude)
        {
            elements = elements.Where(e => !idsToExclude.Contains(e.Id));
            return this;
        }
    }

    public static partial class ElementTransformUtils
    {
        /// <summary>Turns the element by the angle (radians) about the axis line.</summary>
        public static void RotateElement(Document document, ElementId elementId, Line axis, double angle)
        {
            document.AssertModifiable();
            XYZ k = (axis.GetEndPoint(1) - axis.GetEndPoint(0)).Normalize();
            Func<XYZ, XYZ> turn = v => v * Math.Cos(angle) + k.CrossProduct(v) * Math.Sin(angle) + k * (k.DotProduct(v) * (1 - Math.Cos(angle)));
            XYZ p = axis.GetEndPoint(0);
            Transform rotation = new Transform { BasisX = turn(XYZ.BasisX), BasisY = turn(XYZ.BasisY), BasisZ = turn(XYZ.BasisZ), Origin = p - turn(p) };
            Element element = document.GetElement(elementId);
            if (element is Instance instance)
                instance.Placement = rotation.Multiply(instance.Placement);
            else
                element.Geometry = element.Geometry?.Select(g => g.Transformed(rotation)).ToList();
        }
    }
}

namespace Autodesk.Revit.DB.Structure
{
    public enum TranslationRotationValue
    {
        Fixed,
        Release,
        Spring
    }

    public enum AnalyticalStructuralRole
    {
        StructuralRoleUnset,
        StructuralRoleBeam,
        StructuralRoleColumn,
        StructuralRoleMember
    }

    public enum AnalyzeAs
    {
        NotApplicable,
        Gravity,
        Lateral,
        GravityLateral
    }

    public enum AnalyticalCurveSelector
    {
        WholeCurve,
        StartPoint,
        EndPoint
    }

    public class AnalyticalModelSelector
    {
        public AnalyticalModelSelector(Curve curve)
        {
            Curve = curve;
        }

        internal Curve Curve { get; }

        public AnalyticalCurveSelector CurveSelector { get; set; }
    }

    public partial class AnalyticalElement
    {
        /// <summary>A reference to the element; an end selector makes it stand for that end's point.</summary>
        public Reference GetReference(AnalyticalModelSelector selector)
        {
            Reference reference = new Reference(this);
            if (selector.CurveSelector != AnalyticalCurveSelector.WholeCurve)
                reference.GlobalPoint = selector.Curve.GetEndPoint(selector.CurveSelector == AnalyticalCurveSelector.StartPoint ? 0 : 1);
            return reference;
        }
    }

    public partial class AnalyticalMember
    {
        [JsonProperty]
        public AnalyticalStructuralRole StructuralRole { get; set; }

        [JsonProperty]
        public AnalyzeAs AnalyzeAs { get; set; }

        public static AnalyticalMember Create(Document document, Curve curve)
        {
            return document.AddElement(new AnalyticalMember { Curve = curve, CategoryId = BuiltInCategory.OST_AnalyticalMember });
        }
    }

    public partial class AnalyticalPanel
    {
        [JsonProperty]
        internal CurveLoop Outline { get; set; }

        public CurveLoop GetOuterContour() => Outline;

        public static AnalyticalPanel Create(Document document, CurveLoop profile)
        {
            return document.AddElement(new AnalyticalPanel { Outline = profile });
        }
    }

    public class PointLoadType : ElementType
    {
    }

    public class LineLoadType : ElementType
    {
    }

    public class AreaLoadType : ElementType
    {
    }

    public partial class LoadBase
    {
        [JsonProperty(NullValueHandling = NullValueHandling.Ignore)]
        internal ElementId HostId { get; set; }

        [JsonIgnore]
        public ElementId HostElementId => HostId ?? ElementId.InvalidElementId;

        /// <summary>The analytical element a load on the given element lies on: itself, or the one associated with it.</summary>
        internal static AnalyticalElement AnalyticalHost(Document document, ElementId hostElemId)
        {
            if (hostElemId == null)
                throw new ArgumentNullException(nameof(hostElemId));
            AnalyticalToPhysicalAssociationManager manager = AnalyticalToPhysicalAssociationManager.GetAnalyticalToPhysicalAssociationManager(document);
            return document.GetElement(hostElemId) as AnalyticalElement ?? document.GetElement(manager.GetAssociatedElementId(hostElemId)) as AnalyticalElement
                ?? throw new ArgumentException("The host is not an analytical element and has none associated.", nameof(hostElemId));
        }
    }

    public partial class PointLoad
    {
        /// <summary>A load at the point; the host may be null for a load on no element.</summary>
        public static PointLoad Create(Document document, ElementId hostElemId, XYZ point, XYZ forceVector, XYZ momentVector, PointLoadType symbol)
        {
            return document.AddElement(new PointLoad { HostId = hostElemId, Point = point, ForceVector = forceVector, MomentVector = momentVector });
        }
    }

    public partial class LineLoad
    {
        /// <summary>A uniform load along the whole analytical curve of the host.</summary>
        public static LineLoad Create(Document document, ElementId hostElemId, XYZ forceVector1, XYZ momentVector1, LineLoadType symbol)
        {
            Curve curve = AnalyticalHost(document, hostElemId).GetCurve();
            // The moment vector and load type are dropped, and both ends take the same force over
            // the whole analytical curve of the host or of its associated element.
            return Add(document, new LineLoad { HostId = hostElemId, StartPoint = curve.GetEndPoint(0), EndPoint = curve.GetEndPoint(1), ForceVector1 = forceVector1, ForceVector2 = forceVector1 });
        }

        /// <summary>A load on no element along the curve, varying from the first force at its start to the second at its end.</summary>
        public static LineLoad Create(Document document, Curve curve, XYZ forceVector1, XYZ forceVector2, XYZ momentVector1, XYZ momentVector2, LineLoadType symbol, SketchPlane plane)
        {
            return Add(document, new LineLoad { StartPoint = curve.GetEndPoint(0), EndPoint = curve.GetEndPoint(1), ForceVector1 = forceVector1, ForceVector2 = forceVector2 });
        }

        private static LineLoad Add(Document document, LineLoad load)
        {
            load.Parameters = Parameter.Of(StorageType.Double, BuiltInParameter.STRUCTURAL_LOAD_MOMENT_X, BuiltInParameter.STRUCTURAL_LOAD_MOMENT_Y, BuiltInParameter.STRUCTURAL_LOAD_MOMENT_Z);
            load.Parameters[BuiltInParameter.LOAD_PARAMETER_IS_REVERSED] = new Parameter(StorageType.Integer);
            return document.AddElement(load);
        }
    }

    public partial class AreaLoad
    {
        /// <summary>A uniform load over the loops, hosted by a floor, wall or analytical panel.</summary>
        public static AreaLoad Create(Document document, ElementId hostElemId, IList<CurveLoop> loops, XYZ forceVector1, AreaLoadType symbol)
        {
            if (document.GetElement(hostElemId ?? throw new ArgumentNullException(nameof(hostElemId))) == null)
                throw new ArgumentException("The host does not exist in the document.", nameof(hostElemId));
            return document.AddElement(new AreaLoad { HostId = hostElemId, Loops = loops.ToList(), ForceVector1 = forceVector1 });
        }
    }
}

namespace Autodesk.Revit.Creation
{
    using Autodesk.Revit.DB;
    using Autodesk.Revit.DB.Structure;

    public class Document : ItemFactoryBase
    {
        internal Document(DB.Document document) : base(document)
        {
        }

        /// <summary>A column stands at the point on the level; its geometry is its family's, moved there.</summary>
        public FamilyInstance NewFamilyInstance(XYZ location, FamilySymbol symbol, Level level, StructuralType structuralType)
        {
            return AddInstance(Transform.CreateTranslation(location), symbol, level, structuralType);
        }

        /// <summary>A beam runs along the curve; its family's x axis is laid along it.</summary>
        public FamilyInstance NewFamilyInstance(Curve curve, FamilySymbol symbol, Level level, StructuralType structuralType)
        {
            // Only the end points count, and the instance takes its symbol's geometry with no
            // fitting to the curve's length, unlike a Revit beam. For a curve from (0,0,0) to
            // (4,0,0), x is (1,0,0), y is (0,1,0) and z is (0,0,1); a vertical curve uses the X
            // axis instead, which gives y (0,-1,0) and z (1,0,0).
            XYZ x = (curve.GetEndPoint(1) - curve.GetEndPoint(0)).Normalize();
            XYZ y = (Math.Abs(x.Z) > 0.9 ? XYZ.BasisX : XYZ.BasisZ).CrossProduct(x).Normalize();
            Transform placement = new Transform { Origin = curve.GetEndPoint(0), BasisX = x, BasisY = y, BasisZ = x.CrossProduct(y) };
            return AddInstance(placement, symbol, level, structuralType);
        }

        private FamilyInstance AddInstance(Transform placement, FamilySymbol symbol, Level level, StructuralType structuralType)
        {
            if (symbol == null)
                throw new ArgumentNullException(nameof(symbol));
            if (!symbol.IsActive)
                throw new InvalidOperationException("The symbol is not active.");
            // None of these parameters is set from the arguments, whereas Revit gives a column's
            // base level parameter the level that is passed in.
            Dictionary<BuiltInParameter, Parameter> parameters = structuralType == StructuralType.Column
                ? Parameter.Of(StorageType.Double, BuiltInParameter.COLUMN_BASE_OFFSET, BuiltInParameter.COLUMN_TOP_OFFSET)
                : Parameter.Of(StorageType.Double, BuiltInParameter.STRUCTURAL_BEND_DIR_ANGLE, BuiltInParameter.STRUCTURAL_BEAM_END0_ELEVATION,
                    BuiltInParameter.STRUCTURAL_BEAM_END1_ELEVATION, BuiltInParameter.STRUCTURAL_CURVE_ADJUST_LENGTH, BuiltInParameter.STRUCTURAL_CURVE_ADJUST_END_1_LENGTH);
            foreach (BuiltInParameter id in structuralType == StructuralType.Column
                ? new[] { BuiltInParameter.STRUCTURAL_MATERIAL_PARAM, BuiltInParameter.FAMILY_LEVEL_PARAM, BuiltInParameter.FAMILY_TOP_LEVEL_PARAM }
                : new[] { BuiltInParameter.STRUCTURAL_MATERIAL_PARAM })
                parameters[id] = new Parameter(StorageType.ElementId);
            if (structuralType == StructuralType.Column)
                parameters[BuiltInParameter.COLUMN_ATTACHMENT_JUSTIFICATION] = new Parameter(StorageType.String);
            return Document.AddElement(new FamilyInstance
            {
                Placement = placement,
                TypeElementId = symbol.Id,
                CategoryId = symbol.CategoryId,
                Geometry = symbol.Geometry,
                LevelElementId = level?.Id,
                StructuralType = structuralType,
                Parameters = parameters
            });
        }

        /// <summary>A point support at the referenced end, with a state and a spring stiffness per direction.</summary>
        public BoundaryConditions NewPointBoundaryConditions(Reference reference,
            TranslationRotationValue X_Translation, double X_TranslationSpringModulus,
            TranslationRotationValue Y_Translation, double Y_TranslationSpringModulus,
            TranslationRotationValue Z_Translation, double Z_TranslationSpringModulus,
            TranslationRotationValue X_Rotation, double X_RotationSpringModulus,
            TranslationRotationValue Y_Rotation, double Y_RotationSpringModulus,
            TranslationRotationValue Z_Rotation, double Z_RotationSpringModulus)
        {
            // Only a reference from GetReference with a start or end selector carries a point; any
            // other reference throws here.
            if (reference?.GlobalPoint == null)
                throw new ArgumentException("The reference is not to a point.", nameof(reference));
            var states = new[]
            {
                (BuiltInParameter.SUPPORT_PARAM_TRANSLATION_X, BuiltInParameter.SUPPORT_TRANSLATIONAL_STIFFNESS_X, X_Translation, X_TranslationSpringModulus),
                (BuiltInParameter.SUPPORT_PARAM_TRANSLATION_Y, BuiltInParameter.SUPPORT_TRANSLATIONAL_STIFFNESS_Y, Y_Translation, Y_TranslationSpringModulus),
                (BuiltInParameter.SUPPORT_PARAM_TRANSLATION_Z, BuiltInParameter.SUPPORT_TRANSLATIONAL_STIFFNESS_Z, Z_Translation, Z_TranslationSpringModulus),
                (BuiltInParameter.SUPPORT_PARAM_ROTATION_X, BuiltInParameter.SUPPORT_ROTATIONAL_STIFFNESS_X, X_Rotation, X_RotationSpringModulus),
                (BuiltInParameter.SUPPORT_PARAM_ROTATION_Y, BuiltInParameter.SUPPORT_ROTATIONAL_STIFFNESS_Y, Y_Rotation, Y_RotationSpringModulus),
                (BuiltInParameter.SUPPORT_PARAM_ROTATION_Z, BuiltInParameter.SUPPORT_ROTATIONAL_STIFFNESS_Z, Z_Rotation, Z_RotationSpringModulus)
            };
            Dictionary<BuiltInParameter, Parameter> parameters = new Dictionary<BuiltInParameter, Parameter>();
            foreach (var (state, stiffness, value, modulus) in states)
            {
                parameters[state] = new Parameter(StorageType.String);
                parameters[state].Set(value.ToString());
                parameters[stiffness] = new Parameter(StorageType.Double);
                parameters[stiffness].Set(modulus);
            }
            return Document.AddElement(new BoundaryConditions { Type = BoundaryConditionsType.Point, Point = reference.GlobalPoint, Parameters = parameters });
        }
    }
}
