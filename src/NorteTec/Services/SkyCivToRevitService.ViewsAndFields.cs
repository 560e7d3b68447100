/*
 * Creates and adjusts Revit 3D views, and holds the static conversion factors and shared state
 * used across the SkyCivToRevitService partial class. create3DView makes an isometric view named
 * "SkyCiv-3D" in its own transaction. CreateRotatedCroppedView takes the first 3D view in the
 * document and finds its crop box element by comparing what the view shows with the crop box
 * hidden and with it shown. It then turns that element a quarter turn about a vertical axis
 * through the crop box centre. GetNodeValue forwards node lookups to SeldeZaNodeHandler.
 */
using Autodesk.Revit.DB.Structure;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Autodesk.Revit.DB;
using Autodesk.Revit.UI;
using DB = Autodesk.Revit.DB;
using NorteTec.Util;
using Autodesk.Revit.ApplicationServices;
using Newtonsoft.Json.Linq;
using Application = Autodesk.Revit.ApplicationServices.Application;
using View = Autodesk.Revit.DB.View;
using Parameter = Autodesk.Revit.DB.Parameter;
using Document = Autodesk.Revit.DB.Document;
using ElementId = Autodesk.Revit.DB.ElementId;
using Line = Autodesk.Revit.DB.Line;
using Level = Autodesk.Revit.DB.Level;
using Transaction = Autodesk.Revit.DB.Transaction;
using Newtonsoft.Json;
using View3D = Autodesk.Revit.DB.View3D;
using UnitTypeId = Autodesk.Revit.DB.UnitTypeId;

namespace NorteTec.Services
{
    public partial class SkyCivToRevitService
    {
        /// <summary>
        /// Uses the first view family type whose family is ThreeDimensional and returns true only
        /// when CreateIsometric gave back a view, which is then renamed before the commit.
        /// </summary>
        private static bool create3DView(
      Autodesk.Revit.DB.Document doc)
        {
            bool created = false;
            ViewFamilyType viewFamilyType = new FilteredElementCollector(doc).OfClass(typeof(Autodesk.Revit.DB.ViewFamilyType)).ToElements().Cast<Autodesk.Revit.DB.ViewFamilyType>().FirstOrDefault<Autodesk.Revit.DB.ViewFamilyType>(vft => vft.ViewFamily == ViewFamily.ThreeDimensional);
            using (Autodesk.Revit.DB.Transaction transaction = new Autodesk.Revit.DB.Transaction(doc, "create 3D view"))
            {
                transaction.Start();
                View3D view3D = View3D.CreateIsometric(doc, viewFamilyType.Id);
                if (view3D != null)
                {
                    view3D.Name = "SkyCiv-3D";
                    created = true;
                }
                transaction.Commit();
            }
            return created;
        }

        /// <summary>
        /// Works on whichever View3D the collector lists first, so the result depends on the
        /// collector's order.
        /// </summary>
        private static void CreateRotatedCroppedView(Autodesk.Revit.DB.Document doc)
        {
            List<View3D> list = new FilteredElementCollector(doc).OfClass(typeof(View3D)).ToList<Autodesk.Revit.DB.Element>().Cast<View3D>().ToList<View3D>();
            
            View view = list[0];
            View v = null;
            using (Autodesk.Revit.DB.Transaction transaction = new Autodesk.Revit.DB.Transaction(doc))
            {
                transaction.Start("3D View");
                v = view;
                transaction.Commit();
            }
            Autodesk.Revit.DB.Element e = null;
            // The group wraps two visibility toggles so the whole probe can be undone at once,
            // leaving the view's crop box visibility as it was.
            using (TransactionGroup transactionGroup = new TransactionGroup(doc))
            {
                transactionGroup.Start("Temp to find crop box element");
                using (Autodesk.Revit.DB.Transaction transaction = new Autodesk.Revit.DB.Transaction(doc, "Temp to find crop box element"))
                {
                    transaction.Start();
                    v.CropBoxVisible = false;
                    transaction.Commit();
                    // A collector scoped to the view's id returns the elements shown in that view,
                    // so this set leaves out the crop box while it is hidden.
                    FilteredElementCollector viewCollector = new FilteredElementCollector(doc, v.Id);
                    ICollection<ElementId> idsWithoutCropBox = viewCollector.ToElementIds();
                    transaction.Start();
                    v.CropBoxVisible = true;
                    transaction.Commit();
                    viewCollector = new FilteredElementCollector(doc, v.Id);
                    // Removing every id seen while the crop box was hidden leaves the elements
                    // that appear only once it is shown, and the first of these is taken as the
                    // crop box element.
                    viewCollector.Excluding(idsWithoutCropBox);
                    e = viewCollector.FirstElement();
                }
                // Rolling back discards both toggles, but e was read beforehand, so its id stays
                // available for the rotation below.
                transactionGroup.RollBack();
            }
            using (Autodesk.Revit.DB.Transaction transaction = new Autodesk.Revit.DB.Transaction(doc))
            {
                BoundingBoxXYZ cropBox = v.CropBox;
                // The midpoint of Min and Max, which are in the crop box's own coordinates, is its
                // centre. For Min (0,0,0) and Max (10,4,2) under an identity transform the axis
                // passes through (5,2,1).
                XYZ xyz = cropBox.Transform.OfPoint(0.5 * (cropBox.Max + cropBox.Min));
                Autodesk.Revit.DB.Line line = Autodesk.Revit.DB.Line.CreateBound(xyz, xyz + DB.XYZ.BasisZ);
                transaction.Start("Rotate crop box element");
                // The angle is pi/2 radians, a 90 degree turn about the vertical line built above.
                ElementTransformUtils.RotateElement(doc, e.Id, line, 1.5707963267948966);
                transaction.Commit();
            }
        }

        /// <summary>
        /// Passes both arguments straight through and returns SeldeZaNodeHandler's result
        /// unchanged.
        /// </summary>
        internal static double GetNodeValue(object n, int v)
        {
            return SeldeZaNodeHandler.GetNodeValue(n, v);
        }

        /// <summary>
        /// The conversion factors start at 1.0, so values pass through unscaled until one is
        /// assigned.
        /// </summary>
        public static double length_conv_factor = 1.0;
        public static double section_length_conv_factor = 1.0;
        /// <summary>
        /// This is a small absolute tolerance of 1e-5 for comparing doubles.
        /// </summary>
        public static double tol = 0.00001;
        public static double force_conv_factor = 1.0;
        public static double area_load_conv_factor = 1.0;
        public static double line_load_conv_factor = 1.0;
        /// <summary>
        /// These references start as null and hold nothing until other code assigns them.
        /// </summary>
        public static List<Autodesk.Revit.DB.Level> allLevels = null;
        public static List<int> columnMembers = null;
        public static double level_conversion_factor = 1.0;
        public static string extractPathInst = null;
        public static string skyciv_unit_system = null;
        public static string revit_unit_system = null;
        public static Level SkyCivlevel = null;

        private static UIApplication m_revit;
        public static Application revitApp = null;

    }
}
