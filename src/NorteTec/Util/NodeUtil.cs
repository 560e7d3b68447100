using Autodesk.Revit.DB;
using Autodesk.Revit.UI;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using SkyCivAPI.Models;
using ElleTro;
using ElleTro.Extensions;
using NorteTec.Models;
using System;
using System.Collections.Generic;
using System.Linq;
using static NorteTec.Util.BaseUtil;
using static ElleTro.RevitCommandExport;

namespace NorteTec.Util
{
    // Basic tools/utilities for working with node objects and revit XYZ objects
    public class NodeUtil : S3DResultDisplayUtil
    {
        private NodeUtil() { }

        /// <summary>
        /// Rounds each node's X, Y and Z to 5 decimals in place, so the caller's nodes are changed
        /// as well as filtered. The first node seen at a coordinate is kept and later ones are
        /// dropped; an empty input gives an empty list.
        /// </summary>
        public static List<Node> removeDuplicates(List<Node> nodesList) {
            List<Node> list = new List<Node>();
            foreach (Node n in nodesList) {
                n.X = Math.Round(n.X, 5);
                n.Y = Math.Round(n.Y, 5);
                n.Z = Math.Round(n.Z, 5);
                // The values are already rounded above, so rounding again here changes nothing;
                // the duplicate test delegates to containsID against the nodes kept so far.
                if (!RevitExtensions.containsID(Math.Round(n.X, 5), Math.Round(n.Y, 5), Math.Round(n.Z, 5), list)) {
                    list.Add(n);
                }
            }
            return list;
        }

        /// <summary>
        /// Returns the Node object from across the given x,y,z co-ordinates based on a tolerance. 
        /// These coordinates are scaled based on the unit factor given.
        /// </summary>
        /// <param name="nodeList">The nodes list to search for.</param>
        /// <param name="unit_factor">The unit scale factor like m to mm, m to in, etc.</param>
        /// <returns>matching node found, default value: null</returns>
        public static Node GetNodeFromCoords(List<Node> nodeList, double X, double Y, double Z, double unit_factor = 1.0)
        {
            // The 0.01 tolerance is absolute and applied after scaling, so it is measured in the
            // node list's units, not the caller's.
            double tolerance = 0.01;
            
            // A factor of exactly 1.0 is treated as "not given": under METRIC it is replaced by
            // the Meters "from" conversion. A caller who really means 1.0 cannot get it in METRIC
            // mode.
            if (unit_factor == 1.0)
            {
                if (unit_system == "METRIC")
                {
                    unit_factor = BaseUtil.GetConversionUnit("Meters", "from");
                }
            }
            
              
            Node matchingNode = null;
            foreach (Node node in nodeList)
            {
                // Each axis is checked on its own, so this is a box test and not a distance test.
                // The first node inside the box wins, even if a later one is closer.
                if ((Math.Abs(node.X - (X * unit_factor)) <= tolerance) && (Math.Abs(node.Y - (Y * unit_factor)) <= tolerance) && (Math.Abs(node.Z - (Z * unit_factor)) <= tolerance))
                {
                    matchingNode = node;
                    break;
                }
            }
            
            return matchingNode;
        }

        /// <summary>
        /// Returns the Node object from across the given x,y,z co-ordinates based on a tolerance. 
        /// These coordinates are unscaled.
        /// </summary>
        /// <param name="nodeList">The nodes list to search for.</param>
        /// <returns>matching node found, default value: null</returns>
        public static Node GetNodeFromCoords(List<Node> nodeList, double X, double Y, double Z)
        {
            double tolerance = 0.01;
            Node matchingNode = null;
            foreach (Node node in nodeList)
            {
                // Coordinates are compared as given, with no unit scaling. SortNodes depends on
                // this, because its points come from the nodes themselves.
                if ((Math.Abs(node.X - X) <= tolerance) && (Math.Abs(node.Y - Y) <= tolerance) && (Math.Abs(node.Z - Z) <= tolerance))
                {
                    matchingNode = node;
                    break;
                }
            }

            return matchingNode;
        }

        /// <summary>
        /// Returns true if the x, y, z coordinates of both given XYZ objects match. Used for when both objects are in meters.
        /// </summary>
        /// <param name="XYZ" a, b</param>
        /// <returns>true or false</returns>
        public static bool IsEqual(XYZ a, XYZ b)
        {
            double tolerance = 0.01;
            bool ret = false;

            // The box test passes when all three axes differ by at most 0.01, with the limit
            // included.
            if (Math.Abs(a.X - b.X) <= tolerance && Math.Abs(a.Y - b.Y) <= tolerance && Math.Abs(a.Z - b.Z) <= tolerance)
            {
                ret = true;
            }

            return ret;
        }

        /// <summary>
        /// Returns true, if both doubles are equal. Used for when both values are in meters.
        /// </summary>
        /// <param name="XYZ" a, b</param>
        /// <returns>true or false</returns>
        public static bool IsEqual(double a, double b)
        {
            double tolerance = 0.01;
            bool ret = false;

            // The limit is strict here (< 0.01), unlike the XYZ overload, which uses <=.
            if (Math.Abs(a - b) < tolerance)
            {
                ret = true;
            }

            return ret;
        }

        /// <summary>
        /// do string concatenation for all 3 coordinates.
        /// </summary>
        /// <param name="coordinates"></param>
        /// <returns> returns a string </returns>
        public static string PointString(XYZ a)
        {
            // Uses the current-culture ToString with no fixed precision, so the same point can
            // give different strings on different machines.
            return (a.X.ToString() + "/" + a.Y.ToString() + "/" + a.Z.ToString());
        }

        /// <summary>
        /// Rounds the scaled query to 5 decimals to match the rounding done by removeDuplicates.
        /// Returns null when nothing falls within 0.01 on every axis.
        /// </summary>
        public static Node IsExists(XYZ findXYZ, List<Node> nodeList)
        {
            double tolerance = 0.01;
            double unitFactor = 1.0;

            if (unit_system == "METRIC")
            {
                unitFactor = BaseUtil.GetConversionUnit("Meters", "from");
            }

            foreach (Node currentNode in nodeList)
            {
                if ((Math.Abs(currentNode.X - Math.Round(findXYZ.X * unitFactor, 5)) <= tolerance) &&
                    (Math.Abs(currentNode.Y - Math.Round(findXYZ.Y * unitFactor, 5)) <= tolerance) &&
                    (Math.Abs(currentNode.Z - Math.Round(findXYZ.Z * unitFactor, 5)) <= tolerance))
                {
                    return currentNode;
                }
            }
            return null;
        }

        public static int GetExistingID(double x, double y, double z, List<Node> nodes)
        {
            double scaler = 1;
            double tolerance = 0.01;
            // Returns 0 when no node matches, so a real node with Index 0 cannot be told apart
            // from "not found". The scaler is fixed at 1, so no conversion happens.
            int index = 0;
            for (int i = 0; i < nodes.Count(); i++)
            {
                var node = nodes[i];
                if (Math.Abs(node.X - x * scaler) < tolerance && Math.Abs(node.Y - y * scaler) < tolerance && Math.Abs(node.Z - z * scaler) < tolerance)
                {
                    index = node.Index;
                    break;
                }
            }
            return index;
        }

        // This function is used for calculating the middle point of a member's nodes and return its XYZ coordinates.
        public static Dictionary<string, XYZ> GetMemberCenterCoordMapping(JObject inputJsonObject)
        {
            JToken[] inputJsonValues = inputJsonObject.Values().ToArray();
            Dictionary<string, XYZ> memberPointsDict = new Dictionary<string, XYZ>();

            // Node coordinates are scaled by the METRIC factor inside GetModifiedNodes, so centers
            // come out in those scaled units.
            Dictionary<string, XYZ> modelNodes = GetModifiedNodes(inputJsonObject);
            XYZ p1;
            XYZ p2 = null;

            var members = inputJsonObject["members"].ToList();
            foreach (var member in members)
            {
                string mem = member.ToObject<JProperty>().Name;
                string startNode_id = (member.ToObject<JProperty>().Value["node_A"]).ToString();
                // TryGetValue leaves p1 or p2 null when a node id is missing, and GetCenterPoint
                // then throws on the null.
                modelNodes.TryGetValue(startNode_id, out p1);

                string endNode_id = (member.ToObject<JProperty>().Value["node_B"]).ToString();
                modelNodes.TryGetValue(endNode_id, out p2);
                var centerPoint = GetCenterPoint(p1, p2);

                // Dictionary.Add throws if a member name repeats; JSON property names are normally
                // unique.
                memberPointsDict.Add(mem, centerPoint);
            }
            return memberPointsDict;
        }

        /// <summary>
        /// Find configurable member location based on the percentage given.
        /// 50 percentage means middle, 75 percentage is 3/4th of the way, 90 percentage close to end node B, 0 percentage close to node A
        /// 
        /// variables chosen: 50/50 gives out the midpoint, 25/75 gives out the point that lies at 25% from node A or 75% from node B, which is same thing. 
        /// 0/100 gives us the same node A, 100/0 gives us the same node B. 10/90 gives us the point that lies at 10% from node A or 90% from node B.
        /// </summary>
        /// <param name="inputJsonObject"></param>
        /// <param name="percentage"></param>
        /// <returns></returns>
        public static Dictionary<string, XYZ> GetMemberCoordPercentageMapping(JObject inputJsonObject, int percentage)
        {
            JToken[] inputJsonValues = inputJsonObject.Values().ToArray();
            Dictionary<string, XYZ> memberPointsDict = new Dictionary<string, XYZ>();

            Dictionary<string, XYZ> modelNodes = GetModifiedNodes(inputJsonObject);
            XYZ p1;
            XYZ p2 = null;

            var members = inputJsonObject["members"].ToList();
            foreach (var member in members)
            {
                string mem = member.ToObject<JProperty>().Name;
                string startNode_id = (member.ToObject<JProperty>().Value["node_A"]).ToString();
                // If a node id is not found, the point stays null and GetCenterPoint will throw.
                modelNodes.TryGetValue(startNode_id, out p1);

                string endNode_id = (member.ToObject<JProperty>().Value["node_B"]).ToString();
                modelNodes.TryGetValue(endNode_id, out p2);
                // For example, with A=(0,0,0), B=(10,0,0) and 25, the result is (2.5,0,0). The
                // value is not clamped, so 150 gives a point past B.
                var centerPoint = GetCenterPoint(p1, p2, percentage);

                memberPointsDict.Add(mem, centerPoint);
            }
            return memberPointsDict;
        }

        public static Dictionary<string, XYZ> GetModifiedNodes(JObject inputJsonObject)
        {
            JToken[] inputJsonValues = inputJsonObject.Values().ToArray();
            Dictionary<string, XYZ> modelNodes = new Dictionary<string, XYZ>();
            double unit_factor = 1;
            // A null unit_system is treated as METRIC, unlike GetNodeFromCoords and findID, which
            // check only "METRIC".
            if (unit_system == null || unit_system == "METRIC")// Only if something goes wrong. Otherwise the matching will be wrong
            {
                unit_factor = BaseUtil.GetConversionUnit("Meters", "to");
            }

            double tempX;
            double tempY;
            double tempZ = 0;

            // FOREACH NODE
            var nodes = inputJsonObject["nodes"].ToList();
            foreach (var node in nodes)
            {
                string nodeIndex = node.ToObject<JProperty>().Name;

                // Parse input value of XYZ into appropriate number format type to avoid the alert (double to string formatting)
                double.TryParse((node.ToObject<JProperty>().Value["x"]).ToString(), out tempX);
                double.TryParse((node.ToObject<JProperty>().Value["y"]).ToString(), out tempY);
                double.TryParse((node.ToObject<JProperty>().Value["z"]).ToString(), out tempZ);

                // A value that cannot be parsed becomes 0 through TryParse, so a bad coordinate
                // quietly lands on the origin plane. A repeated node key makes Add throw.
                modelNodes.Add(nodeIndex, new XYZ((tempX * unit_factor), (tempY * unit_factor), (tempZ * unit_factor)));
            }

            return modelNodes;
        }
        /// <summary>
        /// The node values are based on origin of the project.
        /// The translation adds/removes the origin of the face based on the displacement.
        /// </summary>
        public static Dictionary<string, XYZ> GetModifiedNodesForFace(JObject inputJsonObject, Autodesk.Revit.DB.Face face)
        {
            double unit_factor = 1;
            if (unit_system == null || unit_system == "METRIC")// Only if something goes wrong. Otherwise the matching will be wrong
            {
                unit_factor = BaseUtil.GetConversionUnit("Meters", "to");
            }
            JToken[] inputJsonValues = inputJsonObject.Values().ToArray();
            Dictionary<string, XYZ> modelNodes = new Dictionary<string, XYZ>();
            double displacement_translation_x = 0;
            double displacement_translation_y = 0;
            double displacement_translation_z = 0;

            if (face is PlanarFace)
            {
                XYZ vector = ((PlanarFace)face).Origin;
                // Negates the face origin so each node is moved relative to the face origin. The
                // check against 0 only avoids producing -0.0.
                displacement_translation_x = vector.X != 0 ? vector.X * -1 : vector.X;
                displacement_translation_y = vector.Y != 0 ? vector.Y * -1 : vector.Y;
                displacement_translation_z = vector.Z != 0 ? vector.Z * -1 : vector.Z;
            }

            double tempX;
            double tempY;
            double tempZ = 0;

            // FOREACH NODE
            var nodes = inputJsonObject["nodes"].ToList();
            foreach (var node in nodes)
            {
                string nodeIndex = node.ToObject<JProperty>().Name;

                // Parse input value of XYZ into appropriate number format type to avoid the alert (double to string formatting)
                double.TryParse((node.ToObject<JProperty>().Value["x"]).ToString(), out tempX);
                double.TryParse((node.ToObject<JProperty>().Value["y"]).ToString(), out tempY);
                double.TryParse((node.ToObject<JProperty>().Value["z"]).ToString(), out tempZ);

                modelNodes.Add(nodeIndex, new XYZ((tempX * unit_factor) + displacement_translation_x, (tempY * unit_factor) + displacement_translation_y, (tempZ * unit_factor) + displacement_translation_z));
            }

            return modelNodes;
        }

        public static XYZ GetCenterPoint(XYZ startPt, XYZ endPt)
        {
            XYZ centerPt = null;
            double centerX, centerY, centerZ;
            double x = 0, y = 0, z = 0;

            double startX = startPt.X;
            double startY = startPt.Y;
            double startZ = startPt.Z;

            double endX = endPt.X;
            double endY = endPt.Y;
            double endZ = endPt.Z;

            // When the two ends are within 0.01 on an axis, the start value is kept instead of
            // averaged, so near-equal ends snap to A. For example, 1.000 and 1.008 give 1.000.
            centerX = IsEqual(startX, endX) ? startX : ((startX + endX) / 2);
            centerY = IsEqual(startY, endY) ? startY : ((startY + endY) / 2);
            centerZ = IsEqual(startZ, endZ) ? startZ : ((startZ + endZ) / 2);

            centerPt = new XYZ(centerX, centerY, centerZ);

            return centerPt;
        }

        public static XYZ GetCenterPoint(XYZ startPt, XYZ endPt, int percentage)
        {
            XYZ centerPt = null;
            double centerX, centerY, centerZ;
            double x = 0, y = 0, z = 0;

            double startX = startPt.X;
            double startY = startPt.Y;
            double startZ = startPt.Z;

            double endX = endPt.X;
            double endY = endPt.Y;
            double endZ = endPt.Z;



            // Linear interpolation from A: for example, 2 to 6 at 75 percent gives 2 + 4*0.75 = 5.
            centerX = IsEqual(startX, endX) ? startX : (startX + (endX - startX) * percentage / 100.0);
            centerY = IsEqual(startY, endY) ? startY : (startY + (endY - startY) * percentage / 100.0);
            centerZ = IsEqual(startZ, endZ) ? startZ : (startZ + (endZ - startZ) * percentage / 100.0);

            centerPt = new XYZ(centerX, centerY, centerZ);

            return centerPt;
        }

        public static Dictionary<XYZ, double> GetNodalDisplacements(string analysisType, JObject analysisResuObject, JObject inputJsonModelObj)
        {
            // creating dictionary for Member-Node mapping
            Dictionary<string, string> memberNodeDict = S3DResultDisplayUtil.GetMemberNodeMapping(inputJsonModelObj);


            JToken[] analysisJsonValues = analysisResuObject.Values().ToArray();
            Dictionary<string, XYZ> modelNodes = GetModifiedNodes(inputJsonModelObj);

            Dictionary<XYZ, double> resultXYZMapping = new Dictionary<XYZ, double>();

            // Creating dummy variables (instances)
            string checkString = "";
            string nodeNumber = "";
            string nodeNumber2 = "";
            XYZ startNodeXYZ;
            XYZ endNodeXYZ = null;

            Dictionary<string, string> analysisTypeMapping = new Dictionary<string, string>()
            {
                {"X Displacements","displacement_x"},
                {"Y Displacements","displacement_y"},
                {"Z Displacements","displacement_z"}
            };
            string selectedAnalysis_type = null;   // i.e: x_displacement, y_displacement, z_displacement
            // For an analysis type not in the map the key stays null; Equals(null) is then false,
            // and the result is empty.
            analysisTypeMapping.TryGetValue(analysisType, out selectedAnalysis_type);

            for (var j = 0; j < analysisJsonValues.Length; j++)
            {
                var member_displacements = analysisJsonValues[j]["member_displacements"].ToList();
                foreach (var member_displacement in member_displacements)
                {
                    // getting all x_displacements from all member IDs one by one
                    JProperty x_displacement = member_displacement.ToObject<JProperty>();
                    // if analysis type = x_displace...
                    if (x_displacement.Name.Equals(selectedAnalysis_type))
                    {
                        // Now since we are inside the XDisplacement block, we will loop immediately inside to get the member IDs
                        foreach (JProperty xDisplace_block_jProp in x_displacement.Values())
                        {
                            // this is where we get the memberIDs
                            string memberID = xDisplace_block_jProp.ToObject<JProperty>().Name;

                            // finding the corresponding nodes based on coordinates from inputJson
                            if (memberNodeDict.ContainsKey(memberID))
                            {
                                // checkString keeps its value from the previous member when
                                // memberID is not mapped, so an unmapped member reuses the last
                                // member's nodes.
                                memberNodeDict.TryGetValue(memberID, out checkString);
                            }
                            if (!(checkString is null))
                            {
                                // Mapping values have the form "A####B". Index 0 is the start
                                // node, read at station "0.0", and index 1 is the end node, read
                                // at "100.0".
                                nodeNumber = checkString.Split(new string[] { "####" }, StringSplitOptions.RemoveEmptyEntries)[0];
                            }
                            modelNodes.TryGetValue(nodeNumber, out startNodeXYZ);
                            // The first value recorded for a shared node wins, across members and
                            // across load cases. A null startNodeXYZ here would throw.
                            if (!(resultXYZMapping.ContainsKey(startNodeXYZ)))
                            {
                                resultXYZMapping.Add(startNodeXYZ, S3DResultDisplayUtil.GetDoubleFormattedValue(xDisplace_block_jProp.Value["0.0"]));
                            }
                            if (!(checkString is null))
                            {
                                nodeNumber2 = checkString.Split(new string[] { "####" }, StringSplitOptions.RemoveEmptyEntries)[1];
                            }
                            modelNodes.TryGetValue(nodeNumber2, out endNodeXYZ);
                            if (!(resultXYZMapping.ContainsKey(endNodeXYZ)))
                            {
                                resultXYZMapping.Add(endNodeXYZ, S3DResultDisplayUtil.GetDoubleFormattedValue(xDisplace_block_jProp.Value["100.0"]));
                            }
                        }
                    }
                }
            }

            return resultXYZMapping;
        }

        public static int findID(double x, double y, double z, List<Node> nodes, bool doConversion = true)
        {
            double unit_factor = 1;
            // With doConversion false, x, y and z are compared and stored as given.
            if (doConversion)
            {
                if (unit_system == "METRIC")// Only if something goes wrong. Otherwise the matching will be wrong
                {
                    unit_factor = BaseUtil.GetConversionUnit("Meters", "from");
                }
            }
            double tolerance = 0.01;
            int index = 0;
            bool exists = false;
            for (int i = 0; i < nodes.Count(); i++)
            {
                var node = nodes[i];
                if (Math.Abs(node.X - x * unit_factor) < tolerance && Math.Abs(node.Y - y * unit_factor) < tolerance && Math.Abs(node.Z - z * unit_factor) < tolerance)
                {
                    index = node.Index;
                    exists = true;
                    break;
                }
            }
            if (!exists)
            {
                // A new node gets Count + 1 as its id and is appended to the caller's list. The
                // ids stay unique only while the existing ones are 1..Count.
                int id_count = nodes.Count() + 1;
                nodes.Add(new Node(id_count, x * unit_factor, y * unit_factor, z * unit_factor));
                index = id_count;
            }
            return index;
        }

        public static XYZ FindCentroid(List<XYZ> points)
        {
            double sumX = 0, sumY = 0, sumZ = 0;
            XYZ centroid;

            foreach (var item in points)
            {
                if (item != null)
                {
                    sumX += item.X;
                    sumY += item.Y;
                    sumZ += item.Z;
                }
            }

            // The divisor counts null entries too, so nulls pull the centroid toward the origin.
            // An empty list gives NaN.
            centroid = new XYZ(sumX / points.Count, sumY / points.Count, sumZ / points.Count);

            return centroid;
        }

        /// <summary>
        /// Sorts the node points as per the analysis engine's needed configuration. X/Y based on the shape. Can be complex.
        /// Will work for only flat faces.
        /// </summary>
        /// <param name="nodes"></param>
        /// <param name="shapeType"></param>
        /// the reference point is used when the shape is line. Otherwise the centroid is calculated from the points.
        /// <returns></returns>
        public static List<Node> SortNodes(List<Node> nodes, ShapeType shapeType, XYZ referencePoint)
        {
            List<XYZ> pointsList = new List<XYZ>();
            foreach (var node in nodes)
            {
                pointsList.Add(new XYZ(node.X, node.Y, node.Z));
            }
            List<XYZ> sortedXYZPoints = SortVertices(pointsList, shapeType, referencePoint);
            List<Node> sortedNodes = new List<Node>();

            foreach (var item in sortedXYZPoints)
            {
                // Rounding to 4 places stays within the 0.01 tolerance. If the lookup misses, a
                // null goes into the result.
                var node = GetNodeFromCoords(nodes, Math.Round(item.X, 4), Math.Round(item.Y, 4), Math.Round(item.Z, 4));
                sortedNodes.Add(node);
            }

            return sortedNodes;
        }

        /// <summary>
        /// Sorts the points list in this order.
        /// Flat (no X axis change): CCW (based on y, z). Extrude Y direction.
        /// Vertical (Z axis): CCW (based on x, y). Extrude X direction.
        /// Flat (no Y axis change): CCW (based on x, z). Extrude Z direction.
        /// All values projected on a plane.
        /// </summary>
        /// <param name="points">List of points to sort.</param>
        /// <param name="shapeType">Shape type of the drawn object.</param>
        /// <param name="referencePoint">Reference point needed when the shape type is a line (incomplete CS).</param>
        /// <returns>Sorted Points List</returns>
        public static List<XYZ> SortVertices(List<XYZ> points, ShapeType shapeType, XYZ referencePoint = null)
        {
            //// Find the centroid/center
            XYZ center = shapeType == ShapeType.LINE ? referencePoint : FindCentroid(points);
            List<double> angles_list = new List<double>();
            // Throws on an empty list. A null first point skips sorting, and the list comes back
            // unchanged.
            XYZ firstPoint = points.ToArray()[0];
            if (firstPoint != null)
            {
                double x = firstPoint.X;
                double y = firstPoint.Y;
                double z = firstPoint.Z;
                bool flatX = true;
                bool flatY = true;
                bool flatZ = true;

                // The flatness checks use exact equality, so a tiny floating-point drift leaves a
                // flag false and that plane is not sorted.
                for (int i = 1; i < points.Count; i++)
                {
                    // Flat X if all x values are equal
                    if (points[i].X != x)
                    {
                        flatX = false;
                    }
                    // Flat Y if all y values are equal
                    if (points[i].Y != y)
                    {
                        flatY = false;
                    }
                    // Flat Z if all z values are equal
                    if (points[i].Z != z)
                    {
                        flatZ = false;
                    }
                }

                // Vertical
                if (flatZ)
                {
                    // Sort an X extrusion
                    points.Sort(delegate (XYZ a, XYZ b)
                                            {
                                                // Atan2(x, y), with the arguments swapped, measures
                                                // the angle from the +Y axis toward +X, so the order
                                                // is by that bearing, in the range -180 to 180.
                                                var a_angle = Math.Atan2(a.X - center.X, a.Y - center.Y) * 180 / Math.PI;
                                                var b_angle = Math.Atan2(b.X - center.X, b.Y - center.Y) * 180 / Math.PI;
                                                if (a_angle < b_angle)
                                                {
                                                    return -1;
                                                }
                                                else if (a_angle > b_angle)
                                                {
                                                    return 1;
                                                }
                                                return 0;
                                            });
                }
                // Flat X
                if (flatX)
                {
                    // Sort a Y extrusion

                    points.Sort(delegate (XYZ a, XYZ b)
                    {
                        var a_angle = Math.Atan2(a.Y - center.Y, a.Z - center.Z) * 180 / Math.PI;
                        var b_angle = Math.Atan2(b.Y - center.Y, b.Z - center.Z) * 180 / Math.PI;

                        if (a_angle < b_angle)
                        {
                            return -1;
                        }
                        else if (a_angle > b_angle)
                        {
                            return 1;
                        }
                        return 0;
                    });
                }

                // Flat Y
                if (flatY)
                {
                    // Sort a Z extrusion

                    points.Sort(delegate (XYZ a, XYZ b)
                    {
                        var a_angle = Math.Atan2(a.X - center.X, a.Z - center.Z) * 180 / Math.PI;
                        var b_angle = Math.Atan2(b.X - center.X, b.Z - center.Z) * 180 / Math.PI;

                        if (a_angle < b_angle)
                        {
                            return -1;
                        }
                        else if (a_angle > b_angle)
                        {
                            return 1;
                        }
                        return 0;
                    });
                }
            }
            return points;
        }
        public static double GetDist2points(XYZ p1, XYZ p2)
        {
            double distance;
            // Vector3D is used only to hold the differences; the result is the plain Euclidean
            // distance.
            Vector3D diff = new Vector3D(p2.X - p1.X, p2.Y - p1.Y, p2.Z - p1.Z);
            distance = Math.Sqrt(diff.X * diff.X + diff.Y * diff.Y + diff.Z * diff.Z);
            return distance;
        }
    }
}
