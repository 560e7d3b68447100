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
        /// <summary>
        /// Revit gives these members large negative integer values; here they count up from 0, so
        /// their numbers do not match Revit's.
        /// </summary>
        ALL_MODEL_MARK,
        STRUCTURAL_FOUNDATION_LEVEL_PARAM,
        COLUMN_ATTACHMENT_JUSTIFICATION,
        COLUMN_BASE_OFFSET,
        COLUMN_BASE_OFFSET_FROM_TAG,
        COLUMN_LOCATION_MARK,
        COLUMN_TOP_LEVEL_MARK,
        COLUMN_TOP_OFFSET,
        COLUMN_TOP_OFFSET_FROM_TAG,
        FLOOR_ATTR_THICKNESS_PARAM,
        STRUCTURAL_ANALYTICAL_MODEL_JUSTIFICATION_X,
        STRUCTURAL_ANALYTICAL_MODEL_JUSTIFICATION_Y,
        STRUCTURAL_BEAM_END0_ELEVATION,
        STRUCTURAL_BEAM_END1_ELEVATION,
        STRUCTURAL_BEND_DIR_ANGLE,
        SUPPORT_PARAM_TRANSLATION_X,
        SUPPORT_PARAM_TRANSLATION_Y,
        SUPPORT_PARAM_TRANSLATION_Z,
        SUPPORT_PARAM_ROTATION_X,
        SUPPORT_PARAM_ROTATION_Y,
        SUPPORT_PARAM_ROTATION_Z,
        SUPPORT_TRANSLATIONAL_STIFFNESS_X,
        SUPPORT_TRANSLATIONAL_STIFFNESS_Y,
        SUPPORT_TRANSLATIONAL_STIFFNESS_Z,
        SUPPORT_ROTATIONAL_STIFFNESS_X,
        SUPPORT_ROTATIONAL_STIFFNESS_Y,
        SUPPORT_ROTATIONAL_STIFFNESS_Z,
        LINE_COLOR,
        TEXT_SIZE,
        TEXT_STYLE_BOLD,
        TEXT_WIDTH_SCALE,
        DATUM_VOLUME_OF_INTEREST,
        FAMILY_LEVEL_PARAM,
        FAMILY_TOP_LEVEL_PARAM,
        LOAD_PARAMETER_IS_REVERSED,
        MEMBER_LENGTH_CUT1,
        MEMBER_LENGTH_CUT1_COND_X,
        MEMBER_LENGTH_CUT2,
        MEMBER_LENGTH_CUT2_COND_X,
        STRUCTURAL_CURVE_ADJUST_END_1_LENGTH,
        STRUCTURAL_CURVE_ADJUST_LENGTH,
        STRUCTURAL_LOAD_MOMENT_X,
        STRUCTURAL_LOAD_MOMENT_Y,
        STRUCTURAL_LOAD_MOMENT_Z,
        STRUCTURAL_MATERIAL_PARAM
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
            // Revit formats integer and double values as text with their units; here those give
            // null, because AsString only returns text for string parameters.
            return AsString();
        }

        internal Parameter Copy() => (Parameter)MemberwiseClone();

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
            { BuiltInCategory.OST_AnalyticalMember, "Analytical Members" },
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
