/*
 * Turns a JSON node into a Revit XYZ, scaling each coordinate by
 * SkyCivToRevitService.length_conv_factor. ConvertNode keeps the axes as they are.
 * ConvertNodeWithAxis reorders them so that the given vertical axis becomes Z, and returns null
 * for any axis name other than "Z" or "Y".
 */
using NorteTec.Services;
using Autodesk.Revit.DB;
using Newtonsoft.Json.Linq;

namespace NorteTec.Util
{
    public partial class SeldeZaNodeHandler
    {
        public static XYZ ConvertNodeWithAxis(dynamic node, string vertical_axis)
        {
            XYZ atpoint = null;

            double n0_x = GetNodeValue(node, 0);
            double n0_y = GetNodeValue(node, 1);
            double n0_z = GetNodeValue(node, 2);

            if (vertical_axis == "Z")
            {
                // With Z vertical, a node (1, 2, 3) becomes (2, -1, 3) times the factor, which is
                // a quarter turn about Z.
                atpoint = new XYZ(SkyCivToRevitService.length_conv_factor * n0_y, SkyCivToRevitService.length_conv_factor * -n0_x, SkyCivToRevitService.length_conv_factor * n0_z);
            }
            else if (vertical_axis == "Y")
            {
                // With Y vertical, a node (1, 2, 3) becomes (1, -3, 2) times the factor, so the
                // source Y becomes the height.
                atpoint = new XYZ(SkyCivToRevitService.length_conv_factor * n0_x, SkyCivToRevitService.length_conv_factor * -n0_z, SkyCivToRevitService.length_conv_factor * n0_y);
            }

            return atpoint;
        }

        public static XYZ ConvertNode(dynamic node, string vertical_axis)
        {
            XYZ atpoint = null;

            double n0_x = GetNodeValue(node, 0);
            double n0_y = GetNodeValue(node, 1);
            double n0_z = GetNodeValue(node, 2);

            atpoint = new XYZ(SkyCivToRevitService.length_conv_factor * n0_x, SkyCivToRevitService.length_conv_factor * n0_y, SkyCivToRevitService.length_conv_factor * n0_z);
            return atpoint;
        }

        /// <summary>
        /// Reads coordinate 0, 1 or 2 (x, y, z) of a node given as its JSON property or its
        /// {x, y, z} object. A missing node gives NaN, which equals no coordinate.
        /// </summary>
        public static double GetNodeValue(object node, int axisIndex)
        {
            JToken token = node is JProperty property ? property.Value : node as JToken;
            if (token == null || token.Type == JTokenType.Null)
            {
                return double.NaN;
            }
            // An axisIndex outside 0 to 2 throws IndexOutOfRangeException.
            return token.Value<double>(new[] { "x", "y", "z" }[axisIndex]);
        }
    }
}
