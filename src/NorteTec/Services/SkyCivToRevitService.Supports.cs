/*
 * Creates Revit point boundary conditions from the supports of a dynamic structure object. Each
 * support is placed on the analytical model of a member element that was created earlier. For each
 * support, the code scans the members for one whose node A or node B equals the support node. It
 * then looks up that member's Revit element id in member_ids and picks the matching start or end
 * reference on the analytical curve. Each of the six restraint code characters is passed to
 * CreateStatus, and the resulting state and value entries feed NewPointBoundaryConditions inside a
 * transaction per support.
 */
using System;
using System.Collections.Generic;
using Autodesk.Revit.DB;
using Autodesk.Revit.DB.Structure;
using NorteTec.Util;

namespace NorteTec.Services
{
    public partial class SkyCivToRevitService
    {
        #region Supports
        public static void HandleSupports(Document doc, dynamic structure_obj, Dictionary<int, ElementId> member_ids) 
        {
            dynamic supportsList = structure_obj["supports"];

            foreach (var support_obj in supportsList)
            {
                if (support_obj == null)
                    continue;

                // Each support entry is read through First to reach its details, just as member
                // entries are below, where Name supplies the member number.
                dynamic support_details = support_obj.First;
                double support_node = Convert.ToInt32(support_details["node"].Value);

                int member_number = 0;

                bool isStartPoint = false;

                // Finds the member whose start node or end node holds the support
                int index = 0;
                // The first match wins, and node A is tested before node B for each member, so a
                // node shared by several members attaches to the earliest listed member.
                foreach (var member_details in structure_obj["members"])
                {
                    if (member_details == null) { index += 1; continue; }

                    dynamic member = member_details.First;
                    var node_A_id = Convert.ToInt32(member["node_A"].Value);
                    var node_B_id = Convert.ToInt32(member["node_B"].Value);

                    if (support_node == node_A_id)
                    {
                        // Start point of a beam
                        isStartPoint = true;
                        member_number = Convert.ToInt32(member_details.Name);
                        break;
                    }

                    if (support_node == node_B_id)
                    {
                        // End point of a beam
                        isStartPoint = false;
                        member_number = Convert.ToInt32(member_details.Name);
                        break;
                    }
                }

                // If no member matched, member_number stays 0, so the support is skipped unless
                // member_ids holds key 0.
                if (!member_ids.ContainsKey(member_number))
                    continue;

                Curve curve = null;
                ElementId member_id = null;

                member_ids.TryGetValue(member_number, out member_id);

                FamilyInstance memberFI = doc.GetElement(member_id) as FamilyInstance;
                AnalyticalElement AM = BaseUtil.GetAnalyticalModel(doc, memberFI);

                Reference curveRef = null;

                curve = AM.GetCurve();
                // When the analytical model has no curve, curveRef stays null and is still passed
                // to NewPointBoundaryConditions.
                if (curve != null)
                {
                    AnalyticalModelSelector selector = new AnalyticalModelSelector(curve);

                    // StartPoint: At the start of the projected span
                    // EndPoint: At the end of the projected span
                    if (isStartPoint)
                    {
                        selector.CurveSelector = AnalyticalCurveSelector.StartPoint;
                    }
                    else
                    {
                        selector.CurveSelector = AnalyticalCurveSelector.EndPoint;
                    }

                    curveRef = AM.GetReference(selector);
                }

                // The code is read by position: characters 0 to 2 are translations X, Y and Z, and
                // 3 to 5 are rotations. A code shorter than six characters throws
                // IndexOutOfRangeException here, outside the try block.
                string restraint_code = support_details["restraint_code"].Value;

                var TX = CreateStatus(restraint_code[0], support_details, "tx");
                var TY = CreateStatus(restraint_code[1], support_details, "ty");
                var TZ = CreateStatus(restraint_code[2], support_details, "tz");

                var RX = CreateStatus(restraint_code[3], support_details, "rx");
                var RY = CreateStatus(restraint_code[4], support_details, "ry");
                var RZ = CreateStatus(restraint_code[5], support_details, "rz");

                var support_family = FindElementByName(doc, typeof(Family), "") as Family;

                // Each support gets its own transaction, so a failure rolls back only that
                // support's condition and the loop continues.
                Transaction trans = new Transaction(doc, $"Create Boundary Conditions");
                try
                {
                    trans.Start();
                    BoundaryConditions pointBoundaryCondition = memberFI.Document.Create.NewPointBoundaryConditions(curveRef,
                        TX["state"], TX["value"], TY["state"], TY["value"], TZ["state"], TZ["value"],
                        RX["state"], RX["value"], RY["state"], RY["value"], RZ["state"], RZ["value"]);
                }catch(Exception ex)
                {
                    Console.WriteLine(ex);
                    trans.RollBack();
                }
                finally
                {
                    // After a rollback the status is no longer Started, so only a successful
                    // creation is committed.
                    if (trans.GetStatus() == TransactionStatus.Started)
                        trans.Commit();
                }
            }
        }

        #endregion
    }
}
