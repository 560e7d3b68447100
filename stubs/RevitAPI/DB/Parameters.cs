// Plain stand-in for Revit's API: built-in parameters that really store values, and element
// categories. An element carries the parameters listed for it (in its document file, or given by the
// stand-in when it creates the element); get_Parameter gives null for any other, as Revit does.
using System.Collections.Generic;
using Newtonsoft.Json;

namespace Autodesk.Revit.DB
{
    public enum BuiltInParameter
    {
        INVALID = -1,
        ALL_MODEL_MARK,
        STRUCTURAL_FOUNDATION_LEVEL_PARAM
    }

    public enum StorageType
    {
        None,
        Integer,
        Double,
        String,
        ElementId
    }

    [JsonObject(MemberSerialization.OptIn)]
    public partial class Parameter
    {
        [JsonProperty]
        private string text;

        [JsonProperty]
        private ElementId elementId = ElementId.InvalidElementId;

        [JsonConstructor]
        internal Parameter(StorageType storageType)
        {
            StorageType = storageType;
        }

        [JsonProperty]
        public StorageType StorageType { get; private set; }

        internal Element Element { get; set; }

        public string AsString() => StorageType == StorageType.String ? text : null;

        /// <summary>The value as Revit shows it: an element id shows the element's name.</summary>
        public string AsValueString()
        {
            if (StorageType == StorageType.ElementId)
                return Element.Document.GetElement(elementId)?.Name;
            return AsString();
        }

        public bool Set(string value)
        {
            Element?.Document?.AssertModifiable();
            if (StorageType != StorageType.String)
                return false;
            text = value;
            return true;
        }
    }

    public partial class Category
    {
        private static readonly Dictionary<BuiltInCategory, string> Names = new Dictionary<BuiltInCategory, string>
        {
            { BuiltInCategory.OST_GenericModel, "Generic Models" },
            { BuiltInCategory.OST_Levels, "Levels" },
            { BuiltInCategory.OST_Materials, "Materials" },
            { BuiltInCategory.OST_StructuralColumns, "Structural Columns" },
            { BuiltInCategory.OST_StructuralFraming, "Structural Framing" }
        };

        internal Category(BuiltInCategory category)
        {
            Name = Names[category];
            HasMaterialQuantities = category != BuiltInCategory.OST_Levels && category != BuiltInCategory.OST_Materials;
        }

        public string Name { get; }

        public bool HasMaterialQuantities { get; }
    }
}
