using System.Collections.Generic;
using Autodesk.Revit.DB;

namespace ElleTro.Models
{
    /// <summary>
    /// The visibility choices: those in force for ModelTaggerService, those stored per document for
    /// S3DVisiblitySettingsForm, and the meshed plate shapes drawn so far.
    /// </summary>
    public static class VisibilitySettings
    {
        public static List<string> VisibilityList { get; set; } = new List<string>();

        public static Dictionary<string, List<string>> VisiblityDict { get; set; } = new Dictionary<string, List<string>>();

        public static List<ElementId> MeshElementIdList { get; set; } = new List<ElementId>();
    }
}
