/*
 * Describes an opening by start and end Revit points and formats it for text output.
 */
using Autodesk.Revit.DB;
using Autodesk.Revit.UI;
using System.Windows.Forms;
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;
using NorteTec;
using SkyCivAPI;
using NorteTec.Util;

namespace NorteTec.Models
{
    public class WallOpening2d
    {
        public XYZ Start { get; set; }
        public XYZ End { get; set; }

        /// <summary>
        /// Each point's text is produced by NodeUtil.PointString.
        /// </summary>
        public override string ToString()
        {
            return "(" + NodeUtil.PointString(Start) + "-" + NodeUtil.PointString(End) + ")";
        }
    }
}
