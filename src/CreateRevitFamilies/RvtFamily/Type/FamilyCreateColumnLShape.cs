/*
 * Builds an L-shaped column family in a Revit family document from a dynamic section description
 * whose sizes are in millimetres. Execute reads the BFw, BFt, h and LFt dimensions, then inside
 * one transaction calls AddReferencePlanes, CreateSolid, AddAlignments, AddParameters and
 * AddDimensions in that order, commits, and saves the family. AddReferencePlanes fills the shared
 * points and pts fields, which CreateSolid and createProfileLShape read, so it has to run first.
 * Reference planes and levels are found by name through findElement, and later steps look up
 * again, by name, the planes that earlier steps recreated.
 */
using Autodesk.Revit.ApplicationServices;
using Autodesk.Revit.Attributes;
using Autodesk.Revit.DB;
using Autodesk.Revit.UI;
using System;
using System.Collections.Generic;
using System.Linq;

namespace CreateRevitFamilies.RvtFamily.Type
{
    public class FamilyCreateColumnLShape : FamilyCreateColumnBaseShape, IFamilyCreateColumnShape
    {
        Autodesk.Revit.ApplicationServices.Application _rvtApp;
        Autodesk.Revit.DB.Document _rvtDoc;
        Autodesk.Revit.DB.Document _fDoc;
        /// <summary>
        /// Section dimensions in feet, set by Execute before any geometry step; they place the
        /// offset planes and become the family parameter values.
        /// </summary>
        double h, BFw, BFt, LFt = 0;
        /// <summary>
        /// Array copy of points, made once points is filled; its extents place the reference planes
        /// and its lowest Y is the target of the move in CreateSolid.
        /// </summary>
        XYZ[] pts=null;
        /// <summary>
        /// Profile vertices in feet with Z = 0, in the order the section lists them;
        /// createProfileLShape joins them in this order.
        /// </summary>
        private List<Autodesk.Revit.DB.XYZ> points = null;
        /// <summary>
        /// Stores the unit system and family name on the base class and passes the unit system to
        /// CalculateConversionFactor before any geometry is built.
        /// </summary>
        public FamilyCreateColumnLShape(string unit_system, string family_name)
        {
            UnitSystem = unit_system;
            FamilyName = family_name;
            CalculateConversionFactor(unit_system);
        }
        /// <summary>
        /// Runs the whole build on the documents carried by the model and returns Succeeded once
        /// the family has been saved.
        /// </summary>
        public Autodesk.Revit.UI.Result Execute(Models.FamilyCreationModel familyCreationModel)
        {
            _rvtApp = familyCreationModel.RevitApp;
            Autodesk.Revit.DB.Document rvtDoc = familyCreationModel.RevitDoc;
            Autodesk.Revit.DB.Document familyDoc = familyCreationModel.FamilyDoc;
            dynamic section = familyCreationModel.Section;
            string structuralType = familyCreationModel.StructuralType.ToString();

            _rvtDoc = rvtDoc;
            _fDoc = familyDoc;
            FamilyDoc = familyDoc;

            List<string> data = new List<string>();

            string oFamilyName;
            string famName = FamilyName;
            // The family is written as FamilyName plus .rfa into the folder of the project
            // document, e.g. a project in folder P with FamilyName L1 gives P\L1.rfa.
            oFamilyName = System.IO.Path.GetDirectoryName(_rvtDoc.PathName) + @"\" + famName + @".rfa";

            // Every step below changes the family document, so all of them must run between Start
            // and Commit.
            Autodesk.Revit.DB.Transaction t = new Autodesk.Revit.DB.Transaction(familyDoc, "Create Sectional Family");
            t.Start();
            var aux = section.aux;
            var polygons = aux["polygons"];
            // Only the first polygon supplies the dimensions; each one is a millimetre number
            // stored under its "value" key.
            var dimensions = polygons[0]["dimensions"];
            BFw = mmToFeet(dimensions["BFw"]["value"].Value);
            BFt = mmToFeet(dimensions["BFt"]["value"].Value);
            h = mmToFeet(dimensions["h"]["value"].Value);
            LFt = mmToFeet(dimensions["LFt"]["value"].Value);

            // AddDimensions needs the OffsetH and OffsetV planes from AddReferencePlanes and the
            // parameters from AddParameters, so these calls must stay in this order.
            this.AddReferencePlanes(section);
            var extrusion = this.CreateSolid(section);
            this.AddAlignments(extrusion);
            this.AddParameters(section);
            this.AddDimensions();
            t.Commit();

            // Saved only after Commit, so the file holds the finished geometry, parameters and
            // dimensions.
            familyDoc.SaveAs(oFamilyName);
            return Autodesk.Revit.UI.Result.Succeeded;
        }

        /// <summary>
        /// Collects the profile vertices, then places the template's named reference planes at the
        /// profile's extents and adds the OffsetH and OffsetV planes at the flange thicknesses.
        /// </summary>
        private void AddReferencePlanes(dynamic section)
        {
            var aux = section.aux;
            var polygons = aux["polygons"];
            var dimensions = polygons[0]["dimensions"];
            points = new List<Autodesk.Revit.DB.XYZ>();
            // Vertices are gathered from every polygon, although the dimensions come from the
            // first one only.
            foreach (dynamic polygon in aux["polygons"])
            {
                foreach (dynamic p in polygon["points_centroid_shifted"])
                {
                    // Only vertices tagged "regular" or "filletStartEnd" become profile corners;
                    // any other tag is dropped, so the profile runs straight between the kept
                    // vertices.
                    if (p[2] == "regular" || p[2] == "filletStartEnd")
                        points.Add(new XYZ(mmToFeet(p[0].Value), mmToFeet(p[1].Value), 0));
                }
            }

            pts = points.ToArray();
            // Extents of the kept vertices. If no vertex was kept, Min and Max throw
            // InvalidOperationException before any plane is touched.
            double ymin = pts.Select(p => p.Y).Min();
            double ymax = pts.Select(p => p.Y).Max();
            double xmin = pts.Select(p => p.X).Min();
            double xmax = pts.Select(p => p.X).Max();

            Autodesk.Revit.DB.View lowRefLevelView = findElement(typeof(Autodesk.Revit.DB.ViewPlan), "Lower Ref. Level") as Autodesk.Revit.DB.View;

            Autodesk.Revit.DB.ReferencePlane centFrontBackRef = findElement(typeof(Autodesk.Revit.DB.ReferencePlane), "Center (Front/Back)") as Autodesk.Revit.DB.ReferencePlane;
            // The centre plane goes to ymin + h/2, e.g. ymin = -1.5 ft and h = 3 ft put it at Y =
            // 0. X and Z of both ends are kept.
            XYZ centFBBubble = new XYZ(centFrontBackRef.BubbleEnd.X, ymin + (h / 2), centFrontBackRef.BubbleEnd.Z);
            XYZ centFBFree = new XYZ(centFrontBackRef.FreeEnd.X, ymin + (h / 2), centFrontBackRef.FreeEnd.Z);
            // The old plane is deleted and a new one is drawn in the Lower Ref. Level view. It
            // then gets the old name back so every later findElement call finds the new plane.
            _fDoc.Delete(centFrontBackRef.Id);

            centFrontBackRef = _fDoc.FamilyCreate.NewReferencePlane(centFBBubble, centFBFree, XYZ.BasisZ, lowRefLevelView);
            centFrontBackRef.Name = "Center (Front/Back)";

            Autodesk.Revit.DB.ReferencePlane centLeftRightRef = findElement(typeof(Autodesk.Revit.DB.ReferencePlane), "Center (Left/Right)") as Autodesk.Revit.DB.ReferencePlane;
            // The left/right centre sits half the BFw dimension right of the leftmost vertex.
            XYZ centLRBubble = new XYZ(xmin + (BFw / 2), centLeftRightRef.BubbleEnd.Y, centLeftRightRef.BubbleEnd.Z);
            XYZ centLRFree = new XYZ(xmin + (BFw / 2), centLeftRightRef.FreeEnd.Y, centLeftRightRef.FreeEnd.Z);
            _fDoc.Delete(centLeftRightRef.Id);

            centLeftRightRef = _fDoc.FamilyCreate.NewReferencePlane(centLRBubble, centLRFree, XYZ.BasisZ, lowRefLevelView);
            centLeftRightRef.Name = "Center (Left/Right)";



            Autodesk.Revit.DB.ReferencePlane backReferencePlane = findElement(typeof(Autodesk.Revit.DB.ReferencePlane), "Back") as Autodesk.Revit.DB.ReferencePlane;
            // Back is placed on the largest Y of the profile.
            XYZ backBubble = new XYZ(backReferencePlane.BubbleEnd.X, ymax, backReferencePlane.BubbleEnd.Z);
            XYZ backFree = new XYZ(backReferencePlane.FreeEnd.X, ymax, backReferencePlane.FreeEnd.Z);
            _fDoc.Delete(backReferencePlane.Id);

            backReferencePlane = _fDoc.FamilyCreate.NewReferencePlane(backBubble, backFree, XYZ.BasisZ, lowRefLevelView);
            backReferencePlane.Name = "Back";



            Autodesk.Revit.DB.ReferencePlane frontReferencePlane = findElement(typeof(Autodesk.Revit.DB.ReferencePlane), "Front") as Autodesk.Revit.DB.ReferencePlane;
            // Front is moved in place by resetting its end points rather than being deleted and
            // recreated.
            frontReferencePlane.BubbleEnd = new XYZ(frontReferencePlane.BubbleEnd.X, ymin, frontReferencePlane.BubbleEnd.Z);
            frontReferencePlane.FreeEnd = new XYZ(frontReferencePlane.FreeEnd.X, ymin, frontReferencePlane.FreeEnd.Z);

            // OffsetH runs parallel to Front at a distance of BFt, e.g. Front at Y = -1.5 ft and
            // BFt = 0.5 ft give Y = -1.0 ft. AddDimensions labels this gap with BFt.
            XYZ backEndBubble = new XYZ(frontReferencePlane.BubbleEnd.X, frontReferencePlane.BubbleEnd.Y + BFt, frontReferencePlane.BubbleEnd.Z);
            XYZ backEndFree = new XYZ(frontReferencePlane.FreeEnd.X, frontReferencePlane.FreeEnd.Y + BFt, frontReferencePlane.FreeEnd.Z);

            var offseth = _fDoc.FamilyCreate.NewReferencePlane(backEndBubble, backEndFree, XYZ.BasisZ, lowRefLevelView);
            offseth.Name = "OffsetH";


            Autodesk.Revit.DB.ReferencePlane leftReferencePlane = findElement(typeof(Autodesk.Revit.DB.ReferencePlane), "Left") as Autodesk.Revit.DB.ReferencePlane;
            // Left is placed on the smallest X of the profile.
            XYZ leftBubble = new XYZ(xmin, leftReferencePlane.BubbleEnd.Y, leftReferencePlane.BubbleEnd.Z);
            XYZ leftFree = new XYZ(xmin, leftReferencePlane.FreeEnd.Y, leftReferencePlane.FreeEnd.Z);
            _fDoc.Delete(leftReferencePlane.Id);

            leftReferencePlane = _fDoc.FamilyCreate.NewReferencePlane(leftBubble, leftFree, XYZ.BasisZ, lowRefLevelView);
            leftReferencePlane.Name = "Left";

            backEndBubble = new XYZ(leftReferencePlane.BubbleEnd.X, leftReferencePlane.BubbleEnd.Y + LFt, frontReferencePlane.BubbleEnd.Z);
            backEndFree = new XYZ(leftReferencePlane.FreeEnd.X, leftReferencePlane.FreeEnd.Y + LFt, frontReferencePlane.FreeEnd.Z);

            Autodesk.Revit.DB.ReferencePlane rightReferencePlane = findElement(typeof(Autodesk.Revit.DB.ReferencePlane), "Right") as Autodesk.Revit.DB.ReferencePlane;
            // Right is placed on the largest X of the profile.
            XYZ rightBubble = new XYZ(xmax, rightReferencePlane.BubbleEnd.Y, rightReferencePlane.BubbleEnd.Z);
            XYZ rightFree = new XYZ(xmax, rightReferencePlane.FreeEnd.Y, rightReferencePlane.FreeEnd.Z);
            _fDoc.Delete(rightReferencePlane.Id);

            rightReferencePlane = _fDoc.FamilyCreate.NewReferencePlane(rightBubble, rightFree, XYZ.BasisZ, lowRefLevelView);
            rightReferencePlane.Name = "Right";

            // OffsetV runs parallel to the new Left plane at a distance of LFt to its right.
            // AddDimensions labels this gap with LFt.
            XYZ bBubble = new XYZ(leftReferencePlane.BubbleEnd.X + LFt, leftReferencePlane.BubbleEnd.Y, leftReferencePlane.BubbleEnd.Z);
            XYZ bFree = new XYZ(leftReferencePlane.FreeEnd.X + LFt, leftReferencePlane.FreeEnd.Y, leftReferencePlane.FreeEnd.Z);

            var offsetv = _fDoc.FamilyCreate.NewReferencePlane(bBubble, bFree, XYZ.BasisZ, lowRefLevelView);
            offsetv.Name = "OffsetV";
        }


        /// <summary>
        /// Extrudes the vertex profile from the plane named "Reference Plane", then shifts the
        /// solid along Y so its lowest Y matches the lowest vertex Y.
        /// </summary>
        private Autodesk.Revit.DB.Extrusion CreateSolid(dynamic section)
        {
            CurveArrArray curveArrArray = this.createProfileLShape(section);
            Autodesk.Revit.DB.ReferencePlane plane = findElement(typeof(Autodesk.Revit.DB.ReferencePlane), "Reference Plane") as Autodesk.Revit.DB.ReferencePlane;
            SketchPlane sPlane = SketchPlane.Create(_fDoc, plane.GetPlane());

            // One fixed height per unit system, passed through ConvertValue; AddAlignments later
            // ties the top and bottom faces to the reference levels.
            double height = ConvertValue((UnitSystem == "metric" ? 4000 : 157.4803), 0);

            bool isSolid = true;
            Autodesk.Revit.DB.Extrusion pBox = _fDoc.FamilyCreate.NewExtrusion(isSolid, curveArrArray, sPlane, height);
            ElementId ownerId = pBox.OwnerViewId;
            // The bounding box is read in the extrusion's owner view.
            Autodesk.Revit.DB.View referenceView = (Autodesk.Revit.DB.View)_fDoc.GetElement(ownerId);

            BoundingBoxXYZ bb = pBox.get_BoundingBox(referenceView);
            XYZ minBB = bb.Min;

            double minBBy = minBB.Y;

            // The minimum Y is divided by ConversionFactor and rounded to two decimals before
            // ConvertValue, so that rounding limits how precise the shift is.
            minBBy = Math.Round(minBBy / ConversionFactor, 2);

            var centroid_point = section["aux"]["centroid_point"];
            // The move is along Y only, onto the Front plane at the lowest Y of the points. X and
            // the extrusion height stay as sketched.
            Autodesk.Revit.DB.XYZ offset = new Autodesk.Revit.DB.XYZ(0, pts.Min(p => p.Y) - ConvertValue(minBBy, 0), 0);
            // The offset is the target Y minus the converted box minimum, e.g. target -1.2 ft and
            // converted minimum -1.0 ft move the solid by -0.2 ft along Y.
            Autodesk.Revit.DB.ElementTransformUtils.MoveElement(_fDoc, pBox.Id, offset);

            return pBox;
        }

        private Autodesk.Revit.DB.CurveArrArray createProfileLShape(dynamic section)
        {
            String UnitSym = "metric";
            double feetToMM = 3.24;


            int PCLength = pts.Count() - 1;

            Autodesk.Revit.DB.CurveArray currentCurveArray = _rvtApp.Create.NewCurveArray();
            int numOfPoints = pts.Count();
            for (int i = 0; i < numOfPoints; i++)
            {
                int beforePt = (i == 0) ? numOfPoints-1 : i - 1;
                try
                {
                    // Line.CreateBound throws when two consecutive vertices are equal or too
                    // close. The catch prints the exception and leaves that edge out of the loop.
                    currentCurveArray.Append(Autodesk.Revit.DB.Line.CreateBound(points[beforePt], points[i]));
                }
                catch (Exception e) {
                    Console.WriteLine(e);
                }
            }

            // The profile holds this single loop only, so the extrusion has no inner openings.
            Autodesk.Revit.DB.CurveArrArray profile = _rvtApp.Create.NewCurveArrArray();
            profile.Append(currentCurveArray);
            return profile;
        }

        /// <summary>
        /// Aligns the extrusion's top face (+Z normal) with Upper Ref Level and its bottom face (-Z
        /// normal) with Lower Ref. Level in the Front view, so the levels set the column height.
        /// </summary>
        private void AddAlignments(Autodesk.Revit.DB.Extrusion pBox)
        {

            var referenceView = findElement(typeof(Autodesk.Revit.DB.View), "Front") as Autodesk.Revit.DB.View;
            var topRefLevel = findElement(typeof(Autodesk.Revit.DB.Level), "Upper Ref Level") as Autodesk.Revit.DB.Level;
            Autodesk.Revit.DB.Reference topLevelReference = topRefLevel.GetPlaneReference();
            // The normal-only findFace is enough here because the extrusion has one face with a +Z
            // normal and one with a -Z normal.
            Autodesk.Revit.DB.PlanarFace topFace = this.findFace(pBox, new XYZ(0, 0, 1));
            // This Reference is available only because findFace reads the geometry with
            // ComputeReferences set.
            Autodesk.Revit.DB.Reference topFaceReference = topFace.Reference;
            _fDoc.FamilyCreate.NewAlignment(referenceView, topLevelReference, topFaceReference);

            var bottomRefLevel = findElement(typeof(Autodesk.Revit.DB.Level), "Lower Ref. Level") as Autodesk.Revit.DB.Level;
            Autodesk.Revit.DB.Reference bottomLevelReference = bottomRefLevel.GetPlaneReference();
            Autodesk.Revit.DB.PlanarFace botFace = this.findFace(pBox, new XYZ(0, 0, -1));
            Autodesk.Revit.DB.Reference botFaceReference = botFace.Reference;
            _fDoc.FamilyCreate.NewAlignment(referenceView, bottomLevelReference, botFaceReference);

            var referenceViewBottom = findElement(typeof(Autodesk.Revit.DB.ViewPlan), "Lower Ref. Level") as Autodesk.Revit.DB.View;
            var rightRP = findElement(typeof(Autodesk.Revit.DB.ReferencePlane), "Right") as Autodesk.Revit.DB.ReferencePlane;
            var leftRP = findElement(typeof(Autodesk.Revit.DB.ReferencePlane), "Left") as Autodesk.Revit.DB.ReferencePlane;
            var frontRP = findElement(typeof(Autodesk.Revit.DB.ReferencePlane), "Front") as Autodesk.Revit.DB.ReferencePlane;
            var backRP = findElement(typeof(Autodesk.Revit.DB.ReferencePlane), "Back") as Autodesk.Revit.DB.ReferencePlane;
            var offsethRP = findElement(typeof(Autodesk.Revit.DB.ReferencePlane), "OffsetH") as Autodesk.Revit.DB.ReferencePlane;
            var offsetvRP = findElement(typeof(Autodesk.Revit.DB.ReferencePlane), "OffsetV") as Autodesk.Revit.DB.ReferencePlane;

            var rightFace = this.findFace(pBox, new XYZ(1, 0, 0), rightRP);
            var leftFace = this.findFace(pBox, new XYZ(-1, 0, 0));
            var frontFace = this.findFace(pBox, new XYZ(0, -1, 0), frontRP);
            var backFace = this.findFace(pBox, new XYZ(0, 1, 0), backRP);
            var offsetvFace = this.findFace(pBox, new XYZ(1, 0, 0), offsetvRP);
            var offsethFace = this.findFace(pBox, new XYZ(0, 1, 0), offsethRP);

        }
        /// <summary>
        /// Adds four type (not instance) length parameters to the Geometry group and gives each one
        /// its value in feet from Execute. AddDimensions looks these parameters up by name, so the
        /// names must match.
        /// </summary>
        private void AddParameters(dynamic section)
        {
            Autodesk.Revit.DB.FamilyParameter paramBFt = _fDoc.FamilyManager.AddParameter("BFt", Autodesk.Revit.DB.GroupTypeId.Geometry, Autodesk.Revit.DB.SpecTypeId.Length, false);
            Autodesk.Revit.DB.FamilyParameter paramBFw = _fDoc.FamilyManager.AddParameter("BFw", Autodesk.Revit.DB.GroupTypeId.Geometry, Autodesk.Revit.DB.SpecTypeId.Length, false);
            Autodesk.Revit.DB.FamilyParameter paramLFt = _fDoc.FamilyManager.AddParameter("LFt", Autodesk.Revit.DB.GroupTypeId.Geometry, Autodesk.Revit.DB.SpecTypeId.Length, false);
            Autodesk.Revit.DB.FamilyParameter paramh = _fDoc.FamilyManager.AddParameter("h", Autodesk.Revit.DB.GroupTypeId.Geometry, Autodesk.Revit.DB.SpecTypeId.Length, false);

            _fDoc.FamilyManager.Set(paramBFt, BFt);
            _fDoc.FamilyManager.Set(paramBFw, BFw);
            _fDoc.FamilyManager.Set(paramLFt, LFt);
            _fDoc.FamilyManager.Set(paramh, h);
        }
        /// <summary>
        /// Dimensions three plane pairs in the Lower Ref. Level plan view and labels each with a
        /// parameter: Left to OffsetV with LFt, Front to OffsetH with BFt, Front to Back with h.
        /// </summary>
        private void AddDimensions()
        {
            Autodesk.Revit.DB.View referenceViewBottom = findElement(typeof(Autodesk.Revit.DB.ViewPlan), "Lower Ref. Level") as Autodesk.Revit.DB.View;
            var leftRP = findElement(typeof(Autodesk.Revit.DB.ReferencePlane), "Left") as Autodesk.Revit.DB.ReferencePlane;
            var rightRP = findElement(typeof(Autodesk.Revit.DB.ReferencePlane), "Right") as Autodesk.Revit.DB.ReferencePlane;
            var frontRP = findElement(typeof(Autodesk.Revit.DB.ReferencePlane), "Front") as Autodesk.Revit.DB.ReferencePlane;
            var backRP = findElement(typeof(Autodesk.Revit.DB.ReferencePlane), "Back") as Autodesk.Revit.DB.ReferencePlane;
            var offVRP = findElement(typeof(Autodesk.Revit.DB.ReferencePlane), "OffsetV") as Autodesk.Revit.DB.ReferencePlane;
            var offHRP = findElement(typeof(Autodesk.Revit.DB.ReferencePlane), "OffsetH") as Autodesk.Revit.DB.ReferencePlane;

            XYZ p1 = leftRP.FreeEnd;
            XYZ p2 = offVRP.FreeEnd;
            // The dimension line joins the free ends of the two planes; CreateBound throws if
            // those ends coincide.
            Line line = Line.CreateBound(p1, p2);
            ReferenceArray referenceArray = new ReferenceArray();
            referenceArray.Append(leftRP.GetReference());
            referenceArray.Append(offVRP.GetReference());
            Autodesk.Revit.DB.Dimension dim = _fDoc.FamilyCreate.NewDimension(referenceViewBottom, line, referenceArray);
            Autodesk.Revit.DB.FamilyParameter labelRL = _fDoc.FamilyManager.get_Parameter("LFt");
            // Labelling ties the parameter to the gap between the two planes, so a change to the
            // parameter moves them.
            dim.FamilyLabel = labelRL;

            p1 = frontRP.FreeEnd;
            p2 = offHRP.FreeEnd;
            line = Line.CreateBound(p1, p2);
            referenceArray = new ReferenceArray();
            referenceArray.Append(frontRP.GetReference());
            referenceArray.Append(offHRP.GetReference());
            Autodesk.Revit.DB.Dimension dim1 = _fDoc.FamilyCreate.NewDimension(referenceViewBottom, line, referenceArray);
            Autodesk.Revit.DB.FamilyParameter labelBFt = _fDoc.FamilyManager.get_Parameter("BFt");
            dim1.FamilyLabel = labelBFt;

            p1 = frontRP.FreeEnd;
            p2 = backRP.FreeEnd;
            line = Line.CreateBound(p1, p2);
            referenceArray = new ReferenceArray();
            referenceArray.Append(frontRP.GetReference());
            referenceArray.Append(backRP.GetReference());
            Autodesk.Revit.DB.Dimension dim2 = _fDoc.FamilyCreate.NewDimension(referenceViewBottom, line, referenceArray);
            Autodesk.Revit.DB.FamilyParameter labelh = _fDoc.FamilyManager.get_Parameter("h");
            dim2.FamilyLabel = labelh;
        }

        /// <summary>
        /// Adds three named types; each call passes a name, a width and a depth, then two
        /// thicknesses, all in millimetres.
        /// </summary>
        private void addTypes()
        {

            // 600 x 900
            addType("600x900", 600, 900, 150, 225);

            // 1000 x 300
            addType("1000x300", 1000, 300, 250, 75);

            // 600 x 600
            addType("600x600", 600, 600, 150, 150);
        }

        /// <summary>
        /// Creates a type with the given name, then sets Width, Depth, Tw and Td after converting
        /// each from millimetres. Any of these parameters that the family lacks is skipped by its
        /// null check.
        /// </summary>
        private void addType(string name, double w, double d, double tw, double td)
        {
            Autodesk.Revit.DB.FamilyManager fMgr = _rvtDoc.FamilyManager;
            Autodesk.Revit.DB.FamilyType types = fMgr.NewType(name);

            var paramWidth = fMgr.get_Parameter("Width");
            var w_value = mmToFeet(w);
            if (paramWidth != null) fMgr.Set(paramWidth, w_value);

            var paramDepth = fMgr.get_Parameter("Depth");
            var d_value = mmToFeet(d);
            if (paramDepth != null) fMgr.Set(paramDepth, d_value);

            var paramWeb = fMgr.get_Parameter("Tw");
            var tw_value = mmToFeet(tw);
            if (paramWeb != null) fMgr.Set(paramWeb, tw_value);

            var paramO = fMgr.get_Parameter("Td");
            var td_value = mmToFeet(td);
            if (paramO != null) fMgr.Set(paramO, td_value);
        }

        /// <summary>
        /// Same as the overload above, but with Width and Depth only, on the family document's
        /// FamilyManager.
        /// </summary>
        private void addType(string name, double w, double d)
        {
            Autodesk.Revit.DB.FamilyManager fMgr = _fDoc.FamilyManager;
            Autodesk.Revit.DB.FamilyType types = fMgr.NewType(name);

            var paramWidth = fMgr.get_Parameter("Width");
            var w_value = mmToFeet(w);
            if (paramWidth != null) fMgr.Set(paramWidth, w_value);

            var paramDepth = fMgr.get_Parameter("Depth");
            var d_value = mmToFeet(d);
            if (paramDepth != null) fMgr.Set(paramDepth, d_value);
        }

        /// <summary>
        /// Returns the first face of the extrusion's solids whose normal matches and which fully
        /// contains the line between the plane's bubble and free ends, meaning the face lies on
        /// that plane. Returns null if no face qualifies.
        /// </summary>
        private Autodesk.Revit.DB.PlanarFace findFace(Autodesk.Revit.DB.Extrusion pBox, Autodesk.Revit.DB.XYZ normal, Autodesk.Revit.DB.ReferencePlane refPlane)
        {
            Autodesk.Revit.DB.Options options = new Autodesk.Revit.DB.Options();
            // ComputeReferences must be set, or the returned faces carry no Reference for
            // alignment.
            options.ComputeReferences = true;
            Autodesk.Revit.DB.GeometryElement boxGeometry = pBox.get_Geometry(options);
            foreach (Autodesk.Revit.DB.GeometryObject obj in boxGeometry)
            {
                if (obj is Autodesk.Revit.DB.Solid)
                {
                    Autodesk.Revit.DB.Solid solid = obj as Autodesk.Revit.DB.Solid;
                    Autodesk.Revit.DB.FaceArray faceArray = solid.Faces;
                    foreach (Autodesk.Revit.DB.Face face in faceArray)
                    {
                        Autodesk.Revit.DB.PlanarFace planarFace = (Autodesk.Revit.DB.PlanarFace)face;
                        if (planarFace != null && planarFace.FaceNormal.IsAlmostEqualTo(normal))
                        {
                            XYZ p1 = refPlane.BubbleEnd;
                            XYZ p2 = refPlane.FreeEnd;
                            Line line = Line.CreateBound(p1, p2);


                            // Subset means the whole line lies inside the face. A line that
                            // touches the face only in part does not count.
                            if (planarFace.Intersect(line) == SetComparisonResult.Subset)
                            {
                                return planarFace;
                            }
                        }
                    }
                }
            }
            return null;
        }

        /// <summary>
        /// Returns the first face whose normal matches, in the order the solid lists its faces, or
        /// null if none does. L-shaped faces that share a normal are not told apart here.
        /// </summary>
        private Autodesk.Revit.DB.PlanarFace findFace(Autodesk.Revit.DB.Extrusion pBox, Autodesk.Revit.DB.XYZ normal)
        {
            Autodesk.Revit.DB.Options options = new Autodesk.Revit.DB.Options();
            options.ComputeReferences = true;
            Autodesk.Revit.DB.GeometryElement boxGeometry = pBox.get_Geometry(options);
            foreach (Autodesk.Revit.DB.GeometryObject obj in boxGeometry)
            {
                if (obj is Autodesk.Revit.DB.Solid)
                {
                    Autodesk.Revit.DB.Solid solid = obj as Autodesk.Revit.DB.Solid;
                    Autodesk.Revit.DB.FaceArray faceArray = solid.Faces;
                    foreach (Autodesk.Revit.DB.Face face in faceArray)
                    {
                        Autodesk.Revit.DB.PlanarFace planarFace = (Autodesk.Revit.DB.PlanarFace)face;
                        if (planarFace != null && planarFace.FaceNormal.IsAlmostEqualTo(normal))
                        {
                            return planarFace;
                        }
                    }
                }
            }
            return null;
        }
    }
}
