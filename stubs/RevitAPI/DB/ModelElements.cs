// Plain stand-in for Revit's API: what an element carries beyond its id and name (category,
// parameters, geometry and bounding box), and the element kinds that hold geometry: family
// instances, whose geometry is their family's placed by a transform, and direct shapes.
using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json;

namespace Autodesk.Revit.DB
{
    public partial class Element
    {
        [JsonProperty(NullValueHandling = NullValueHandling.Ignore)]
        internal BuiltInCategory? CategoryId { get; set; }

        [JsonProperty(NullValueHandling = NullValueHandling.Ignore)]
        internal Dictionary<BuiltInParameter, Parameter> Parameters { get; set; }

        /// <summary>Stand-in only: the element's geometry objects; a family instance's are in its family's coordinates.</summary>
        [JsonProperty(NullValueHandling = NullValueHandling.Ignore)]
        internal List<GeometryObject> Geometry { get; set; }

        [JsonIgnore]
        public Category Category => CategoryId == null ? null : new Category(CategoryId.Value);

        public Parameter get_Parameter(BuiltInParameter parameterId)
        {
            if (Parameters == null || !Parameters.TryGetValue(parameterId, out Parameter parameter))
                return null;
            parameter.Element = this;
            return parameter;
        }

        public virtual GeometryElement get_Geometry(Options options) => Geometry == null ? null : new GeometryElement(Geometry);

        /// <summary>The box around the element's geometry, or null when it has none; the view is not used.</summary>
        public BoundingBoxXYZ get_BoundingBox(View view)
        {
            List<XYZ> points = get_Geometry(new Options())?.BoundingPoints().ToList();
            if (points == null || points.Count == 0)
                return null;
            return new BoundingBoxXYZ
            {
                Min = new XYZ(points.Min(p => p.X), points.Min(p => p.Y), points.Min(p => p.Z)),
                Max = new XYZ(points.Max(p => p.X), points.Max(p => p.Y), points.Max(p => p.Z))
            };
        }

        internal virtual void Move(XYZ translation)
        {
            Transform move = Transform.CreateTranslation(translation);
            Geometry = Geometry?.Select(g => g.Transformed(move)).ToList();
        }
    }

    public class Instance : Element
    {
        [JsonProperty]
        internal Transform Placement { get; set; } = Transform.Identity;

        public Transform GetTransform() => Placement;

        internal override void Move(XYZ translation)
        {
            Placement = Transform.CreateTranslation(translation).Multiply(Placement);
        }
    }

    public partial class FamilyInstance : Instance
    {
        public GeometryElement GetOriginalGeometry(Options options) => Geometry == null ? null : new GeometryElement(Geometry);

        /// <summary>As in Revit, an instance's geometry is one GeometryInstance of its family's geometry.</summary>
        public override GeometryElement get_Geometry(Options options)
        {
            return Geometry == null ? null : new GeometryElement(new GeometryObject[] { new GeometryInstance(Geometry, Placement) });
        }
    }

    public partial class DirectShape : Element
    {
        public static DirectShape CreateElement(Document document, ElementId categoryId)
        {
            return document.AddElement(new DirectShape
            {
                CategoryId = (BuiltInCategory)categoryId.IntegerValue,
                Parameters = new Dictionary<BuiltInParameter, Parameter> { { BuiltInParameter.ALL_MODEL_MARK, new Parameter(StorageType.String) } }
            });
        }

        public void SetShape(IList<GeometryObject> shape)
        {
            Document.AssertModifiable();
            Geometry = shape.ToList();
        }
    }

    public partial class Level : Element
    {
    }

    public partial class View : Element
    {
    }

    public partial class Reference
    {
        public Reference(Element element)
        {
            ElementId = element.Id;
        }

        public ElementId ElementId { get; }
    }
}
