/*
 * Matches Revit points against an analysis model's node and member lists, and writes member
 * rotation to Revit elements. When the global unit_system is "METRIC", SplitMembers and
 * GetIntermediateMembers scale the points by a metres conversion factor so they compare in the
 * nodes' unit. SplitMembers uses IsPointOnLine to find a member whose interior holds one of two
 * points. GetIntermediateMembers collects nodes that share the line's constant coordinates, sorts
 * them and maps consecutive pairs to members through FindCorrespondingMember.
 * SetRevitAngleRotation converts an analysis rotation angle to radians and stores it on the
 * element.
 */
using System.Collections.Generic;
using System.Linq;
using System;

using NorteTec.Models;
using SkyCivAPI.Models;
using Autodesk.Revit.DB;
using Autodesk.Revit.DB.Structure;
using static ElleTro.RevitCommandExport;

namespace NorteTec.Util
{
    public class MemberUtil
    {
        /// <summary>
        /// Returns the Index of the first member, in list order, whose interior holds the start
        /// point or, failing that, the end point; returns -1 if none does. Members whose nodes are
        /// not found are skipped.
        /// </summary>
        public static int SplitMembers(XYZ startPoint, XYZ endPoint, List<Node> nodes, List<Member> members)
        {
            int startNodeID = NodeUtil.findID(startPoint.X, startPoint.Y, startPoint.Z, nodes, doConversion: true);
            int endNodeID = NodeUtil.findID(endPoint.X, endPoint.Y, endPoint.Z, nodes, doConversion: true);
            int memberID = -1;
            bool pointIsOnLine = false;
            double unit_factor = 1;
            // unit_system comes from the static RevitCommandExport import; any other value leaves
            // the factor at 1.
            if (unit_system == "METRIC")
            {
                unit_factor = BaseUtil.GetConversionUnit("Meters", direction: "from");
            }
            foreach (var member in members)
            {
                int startSkyCivNodeID = member.NodeA;
                int endSkyCivNodeID = member.NodeB;
                var startSkyCivNode = nodes.Where(n => n.Index == startSkyCivNodeID).FirstOrDefault();
                var endSkyCivNode = nodes.Where(n => n.Index == endSkyCivNodeID).FirstOrDefault();
                if (startSkyCivNode != null && endSkyCivNode != null)
                {
                    // The start point is tested first; the end point is tried only when the start
                    // point is not on this member.
                    pointIsOnLine = IsPointOnLine(new XYZ(startSkyCivNode.X, startSkyCivNode.Y,
                        startSkyCivNode.Z), new XYZ(endSkyCivNode.X, endSkyCivNode.Y, endSkyCivNode.Z), 
                        new XYZ(startPoint.X * unit_factor, startPoint.Y * unit_factor, startPoint.Z * unit_factor));
                    if (!pointIsOnLine)
                    {
                        pointIsOnLine = IsPointOnLine(new XYZ(startSkyCivNode.X, startSkyCivNode.Y,
                        startSkyCivNode.Z), new XYZ(endSkyCivNode.X, endSkyCivNode.Y, endSkyCivNode.Z),
                        new XYZ(endPoint.X * unit_factor, endPoint.Y * unit_factor, endPoint.Z * unit_factor));
                        if (pointIsOnLine)
                        {
                            memberID = member.Index;
                        }
                    } else
                    {
                        memberID = member.Index;
                    }
                }
                // The loop stops at the first hit. A member whose node lookup fails leaves
                // pointIsOnLine as it was.
                if (pointIsOnLine)
                {
                    break;
                }
            }
            return memberID;
        }

        /// <summary>
        /// For start (0,0,0) and end (4,0,0), middle (1,0,0) gives 1.00 + 3.00 = 4.00 and passes,
        /// while (1,1,0) gives 1.41 + 3.16 = 4.57 and fails.
        /// </summary>
        public static bool IsPointOnLine(XYZ startPoint, XYZ endPoint, XYZ middlePoint)
        {
            // A point at either end is already a node of the member, so it is not treated as lying
            // inside it.
            if (NodeUtil.IsEqual(startPoint, middlePoint) || NodeUtil.IsEqual(endPoint, middlePoint))
            {
                return false;
            }
            double x1 = startPoint.X, x2 = endPoint.X, x0 = middlePoint.X;
            double y1 = startPoint.Y, y2 = endPoint.Y, y0 = middlePoint.Y;
            double z1 = startPoint.Z, z2 = endPoint.Z, z0 = middlePoint.Z;
            // Rounding to 2 decimals, in whatever unit the coordinates use, sets the tolerance. A
            // point past an end fails because the parts exceed the whole: (5,0,0) gives 6 against
            // 4.
            double lengthFull = Math.Round(Math.Sqrt(((x2 - x1) * (x2 - x1)) + ((y2 - y1) * (y2 - y1)) +
                ((z2 - z1) * (z2 - z1))), 2);
            double length1 = Math.Round(Math.Sqrt(((x0 - x1) * (x0 - x1)) + ((y0 - y1) * (y0 - y1)) +
                ((z0 - z1) * (z0 - z1))), 2);
            double length2 = Math.Round(Math.Sqrt(((x2 - x0) * (x2 - x0)) + ((y2 - y0) * (y2 - y0)) +
                ((z2 - z0) * (z2 - z0))), 2);

            // The sum is rounded too, so that the comparison is of two 2-decimal values. Rounding
            // the two parts on their own can still make the sum off by 0.01 from the full length
            // and miss a point that lies on the line.
            if (lengthFull == Math.Round(length1 + length2, 2))
                return true;
            return false;
        }

        /// <summary>
        /// Returns, in sorted order, the members joining consecutive nodes that share every
        /// coordinate the start and end points have in common. Pairs with no joining member are
        /// left out.
        /// </summary>
        public static List<int> GetIntermediateMembers(XYZ startPoint, XYZ endPoint, List<Node> nodes, List<Member> members)
        {
            bool isSameX = true;
            bool isSameY = true;
            bool isSameZ = true;
            double unit_factor = 1;
            if (unit_system == "METRIC")
            {
                unit_factor = BaseUtil.GetConversionUnit("Meters", direction: "from");
            }
            // Coordinates are compared in the input unit at 4 decimals. If no coordinate is
            // shared, as on a diagonal line, intermediateNodes stays null and an empty list is
            // returned.
            if (!(Math.Round(startPoint.X, 4) == Math.Round(endPoint.X, 4)))
            {
                isSameX = false;
            }
            if (!(Math.Round(startPoint.Y, 4) == Math.Round(endPoint.Y, 4)))
            {
                isSameY = false;
            }
            if (!(Math.Round(startPoint.Z, 4) == Math.Round(endPoint.Z, 4)))
            {
                isSameZ = false;
            }
            List<Node> intermediateNodes = null;
            if (isSameX)
            {
                // Nodes are matched on the shared coordinate alone, so they are not limited to
                // those between the two points.
                intermediateNodes = nodes.Where(n => (Math.Round(n.X, 4) == Math.Round(startPoint.X * unit_factor, 4))).ToList();
            }
            if (isSameY)
            {   
                // If the previous filter found nothing, this one starts again from the full node
                // list.
                if (intermediateNodes == null || intermediateNodes.Count == 0)
                {
                    intermediateNodes = nodes.Where(n => (Math.Round(n.Y, 4) == Math.Round(startPoint.Y * unit_factor, 4))).ToList();
                } else
                {
                    intermediateNodes = intermediateNodes.Where(n => (Math.Round(n.Y, 4) == Math.Round(startPoint.Y * unit_factor, 4))).ToList();
                }
            }
            if (isSameZ)
            {
                if (intermediateNodes == null || intermediateNodes.Count == 0)
                {
                    intermediateNodes = nodes.Where(n => (Math.Round(n.Z, 4) == Math.Round(startPoint.Z * unit_factor, 4))).ToList();
                }
                else
                {
                    intermediateNodes = intermediateNodes.Where(n => (Math.Round(n.Z, 4) == Math.Round(startPoint.Z * unit_factor, 4))).ToList();
                }
            }
            var memberIDs = new List<int>();

            int startNodeID = NodeUtil.findID(startPoint.X, startPoint.Y, startPoint.Z, nodes, doConversion: true);
            int endNodeID = NodeUtil.findID(endPoint.X, endPoint.Y, endPoint.Z, nodes, doConversion: true);

            if (intermediateNodes != null && intermediateNodes.Count > 0)
            {
                // Sorted from the start point in the nodes' unit.
                var sortStartPoint = startPoint.Multiply(unit_factor);
                // The start point is scaled so that the sort runs in the same unit as the node
                // coordinates.
                var sortNodes = NodeUtil.SortNodes(intermediateNodes, 
                    shapeType:ShapeType.LINE, sortStartPoint);
                // Sorted nodes 1, 2, 3 with members 1-2 and 2-3 yield both members; a gap with no
                // member adds nothing.
                for(int i = 0; i + 1 < sortNodes.Count; i++)
                {
                    int memberID = FindCorrespondingMember(sortNodes[i].Index, sortNodes[i+1].Index, members);
                    if (memberID != -1)
                    {
                        memberIDs.Add(memberID);
                    }
                }
            }
            return memberIDs;
        }

        

        /// <summary>
        /// Matches the node pair in either direction and returns the first member found, or -1.
        /// </summary>
        private static int FindCorrespondingMember(int startNodeID, int endNodeID, List<Member> members)
        {
            foreach (var member in members)
            {
                if ((member.NodeA == startNodeID && member.NodeB == endNodeID) || (member.NodeB == startNodeID && member.NodeA == endNodeID))
                {
                    return member.Index;
                }
            }
            return -1;
        }

        /// <summary>
        /// A beam at 30 degrees becomes 120 degrees, about 2.094 rad, and a column at 30 degrees
        /// becomes about -0.524 rad. Any other structural type gets 0.
        /// </summary>
        public static double SetRevitAngleRotation(dynamic element, StructuralType sType, double skyciv_rotation_angle)
        {
            var rotationAngle = 0.0;

            switch (sType)
            {
                case StructuralType.Beam: //   90 + X  radians
                    rotationAngle = 90 + skyciv_rotation_angle;
                    rotationAngle *= Math.PI / 180;
                    break;
                case StructuralType.Column: // -1 * X radians
                    rotationAngle = -1 * skyciv_rotation_angle;
                    rotationAngle *= Math.PI / 180;
                    break;
            }
            // element is dynamic, so get_Parameter is resolved at run time. If the parameter is
            // absent nothing is set, but the angle is still returned.
            var cRotation = element.get_Parameter(BuiltInParameter.STRUCTURAL_BEND_DIR_ANGLE);
            if (cRotation != null)
            {
                cRotation.Set(rotationAngle);
            }
            return rotationAngle;
        }
    }
}
