// Plain stand-in for Revit's API: walls and floors with their types and compound structures, and the
// openings cut in them. A wall's or floor's geometry is an extruded solid (a wall: its footprint
// raised by its height; a floor: its outline extruded down by its thickness); an opening keeps the
// two opposite corners of its rectangle.
using System.Collections.Generic;
using Newtonsoft.Json;

namespace Autodesk.Revit.DB
{
    public partial class CompoundStructure
    {
        [JsonProperty]
        internal List<ElementId> LayerMaterialIds { get; set; } = new List<ElementId>();

        public ElementId GetMaterialId(int layerIndex) => layerIndex < LayerMaterialIds.Count ? LayerMaterialIds[layerIndex] : ElementId.InvalidElementId;
    }

    public partial class HostObjAttributes : ElementType
    {
        [JsonProperty]
        internal CompoundStructure Structure { get; set; }

        public CompoundStructure GetCompoundStructure() => Structure;
    }

    public partial class WallType : HostObjAttributes
    {
        [JsonProperty]
        public double Width { get; internal set; }
    }

    public partial class FloorType : HostObjAttributes
    {
    }

    public partial class Wall : Element
    {
        [JsonIgnore]
        public WallType WallType => Document.GetElement(GetTypeId()) as WallType;
    }

    public partial class Floor : Element
    {
        [JsonIgnore]
        public FloorType FloorType => Document.GetElement(GetTypeId()) as FloorType;
    }

    public partial class Opening : Element
    {
        [JsonProperty]
        internal ElementId HostId { get; set; }

        [JsonProperty]
        public IList<XYZ> BoundaryRect { get; internal set; }

        [JsonIgnore]
        public Element Host => Document.GetElement(HostId);

        public bool IsRectBoundary => BoundaryRect != null;
    }

    public partial class View3D : View
    {
    }

    public partial class SubTransaction
    {
        private readonly Document document;

        public SubTransaction(Document document)
        {
            this.document = document;
        }

        public TransactionStatus Start()
        {
            document.AssertModifiable();
            return TransactionStatus.Started;
        }

        public TransactionStatus Commit() => TransactionStatus.Committed;
    }
}
