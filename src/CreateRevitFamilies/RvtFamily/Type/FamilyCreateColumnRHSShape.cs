/*
 * Builds a Revit column family with a rectangular hollow section profile from a dynamic section
 * description, then saves it as an .rfa file next to the project document. Execute reads b, h and
 * the optional t and tb from the first polygon's dimensions, converting each with ConvertValue.
 * Inside one transaction it then calls AddReferencePlanes, CreateSolid, AddAlignments,
 * AddParameters and AddDimensions, in that order. AddReferencePlanes fills the shared points and
 * pts fields that the solid and profile builders read, so it has to run first. Named planes, views
 * and levels are all found through findElement.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Collections;
using System.IO;

using Autodesk.Revit.UI;
using Autodesk.Revit.DB;
using Autodesk.Revit.ApplicationServices;

using CreateRevitFamilies;
using CreateRevitFamilies.Models;

namespace CreateRevitFamilies.RvtFamily.Type
{
    /// <summary>
    /// Builds one rectangular hollow column family per Execute call. The unit system, family name,
    /// FamilyDoc, ConversionFactor and the ConvertValue and CalculateConversionFactor helpers are
    /// inherited from FamilyCreateColumnBaseShape.
    /// </summary>
    public class FamilyCreateColumnRHSShape : FamilyCreateColumnBaseShape, IFamilyCreateColumnShape
    {
        #region Properties
        private Autodesk.Revit.ApplicationServices.Application _rvtApp;
        private Document _rvtDoc;
        private Document _fDoc;

        // Parameters
        double h;
        double b;
        /// <summary>
        /// t has no initializer, so it is 0 until the section supplies one. tb is set to 0 the same
        /// way; a zero t makes CreateProfileRHSShape leave out the inner loop.
        /// </summary>
        double t;
        double tb = 0;
        /// <summary>
        /// Both are null until AddReferencePlanes fills them from the first polygon's points.
        /// CreateSolid and CreateProfileRHSShape read them later.
        /// </summary>
        XYZ[] pts = null;
        List<XYZ> points = null;
        #endregion

        #region ctor
        /// <summary>
        /// Stores the unit system and family name and runs the conversion setup, so it is in place
        /// before Execute converts any value.
        /// </summary>
        public FamilyCreateColumnRHSShape(string unit_system, string family_name)
        {
            this.UnitSystem = unit_system;
            this.FamilyName = family_name;

            CalculateConversionFactor(unit_system);
        }
        #endregion

        #region Methods (public)
        /// <summary>
        /// Reads the section dimensions into the fields, builds the planes, solid, alignments,
        /// parameters and labelled dimensions in one transaction, commits, and saves the family
        /// document. On success it returns Succeeded.
        /// </summary>
        public Result Execute(FamilyCreationModel familyCreationModel)
        {
            this._rvtApp = familyCreationModel.RevitApp;
            Document _rvtDoc = familyCreationModel.RevitDoc;
            Document _fDoc = familyCreationModel.FamilyDoc;
            dynamic section = familyCreationModel.Section;

            this._rvtDoc = _rvtDoc;
            this._fDoc = _fDoc;
            this.FamilyDoc = _fDoc;

            List<string> list = new List<string>();

            string familyname = FamilyName;
            // The family is saved in the folder of the project document under the family name. A
            // project in folder D with family name N gives D\N.rfa.
            string filePath = Path.GetDirectoryName(_rvtDoc.PathName) + "\\" + familyname + ".rfa";

            // Make new transaction to perform the changes on family document
            Transaction trans = new Transaction(_fDoc, "Create Sectional Family");
            // Every change up to Commit belongs to this one transaction on the family document.
            // SaveAs is called only after the commit.
            trans.Start();

            // Automatically create family
            var dimensions = section.aux["polygons"][0]["dimensions"];

            // b and h are read directly, while t and tb are only read after a null check. A
            // section without t or tb therefore keeps those fields at 0.
            this.b = ConvertValue(dimensions["b"]["value"].Value);

            if (dimensions["t"] != null)
            {
                this.t = ConvertValue(dimensions["t"]["value"].Value);
            }

            this.h = ConvertValue(dimensions["h"]["value"].Value);

            if (dimensions["tb"] != null)
            {
                this.tb = ConvertValue(dimensions["tb"]["value"].Value);
            }

            // The planes have to be placed before CreateSolid, which reads the points collected
            // here. AddParameters has to come before AddDimensions, which looks up the b and h
            // parameters by name.
            AddReferencePlanes(section);

            Extrusion pBox = CreateSolid(section);

            // Create Alignments and make label dimensions beeing parameters
            AddAlignments(pBox);
            AddParameters(section);
            AddDimensions();


            trans.Commit();

            _fDoc.SaveAs(filePath);

            return Result.Succeeded;
        }
        #endregion

        #region Methods




        /// <summary>
        /// Collects the outline points of the first polygon, then moves the standard family planes
        /// to the outline's extremes. Center (Front/Back) goes to mid Y and Center (Left/Right) to
        /// mid X; Back goes to max Y, Front to min Y, Left to min X and Right to max X. For points
        /// with X from -100 to 100 and Y from -150 to 150, both centers land at 0, Left at -100,
        /// Right at 100, Front at -150 and Back at 150.
        /// </summary>
        private void AddReferencePlanes(dynamic section)
        {
            var aux = section.aux;
            var polygons = aux["polygons"];
            var dimensions = aux["polygons"][0]["dimensions"];

            points = new List<XYZ>();
            // The counter limits point collection to the first polygon; any later polygons are
            // walked over but add nothing.
            int i = 1;
            foreach (var polygon in section.aux["polygons"])
            {
                if (i == 1)
                {
                    foreach(var point in polygon["points_centroid_shifted"])
                    {
                        // Each point holds X, Y and a tag. Only points tagged regular or
                        // filletStartEnd are kept, and their X and Y are converted.
                        if (point[2] == "regular" || point[2] == "filletStartEnd")
                        {
                            points.Add(new XYZ(ConvertValue(point[0].Value), ConvertValue(point[1].Value), 0));
                        }
                    }
                }
                i = i + 1;
            }

            pts = points.ToArray();

            // If no point passed the tag filter, pts is empty and Min throws
            // InvalidOperationException.
            double min_y = pts.Select(p => p.Y).Min();
            double max_y = pts.Select(p => p.Y).Max();
            double min_x = pts.Select(p => p.X).Min();
            double max_x = pts.Select(p => p.X).Max();

            View plan_view = findElement(typeof(ViewPlan), "Lower Ref. Level") as View;

            //find center0 plane and set position
            ReferencePlane centerX = findElement(typeof(ReferencePlane), "Center (Front/Back)") as ReferencePlane;
            // The new plane's Y is the average of the outline's extremes, midway between Front
            // and Back.
            XYZ start1 = new XYZ(centerX.BubbleEnd.X, ((max_y + min_y) / 2), centerX.BubbleEnd.Z);
            XYZ end1 = new XYZ(centerX.FreeEnd.X, ((max_y + min_y) / 2), centerX.FreeEnd.Z);
            // The plane is deleted and recreated at the new position in the lower-level plan view.
            // Its name is set again so that later findElement calls still find it.
            _fDoc.Delete(centerX.Id);
            centerX = _fDoc.FamilyCreate.NewReferencePlane(start1, end1, XYZ.BasisZ, plan_view);
            centerX.Name = "Center (Front/Back)";

            //find center1 plane and set position
            ReferencePlane centerY = findElement(typeof(ReferencePlane), "Center (Left/Right)") as ReferencePlane;
            XYZ start2 = new XYZ(((max_x + min_x) / 2), centerY.BubbleEnd.Y, centerY.BubbleEnd.Z);
            XYZ end2 = new XYZ(((max_x + min_x) / 2), centerY.FreeEnd.Y, centerY.FreeEnd.Z);
            _fDoc.Delete(centerY.Id);
            centerY = _fDoc.FamilyCreate.NewReferencePlane(start2, end2, XYZ.BasisZ, plan_view);
            centerY.Name = "Center (Left/Right)";

            //find plane0 and set position
            ReferencePlane plane0 = findElement(typeof(ReferencePlane), "Front") as ReferencePlane;
            ReferencePlane pb = findElement(typeof(ReferencePlane), "Back") as ReferencePlane;
            XYZ start3 = new XYZ(pb.BubbleEnd.X, max_y, pb.BubbleEnd.Z);
            XYZ end3 = new XYZ(pb.FreeEnd.X, max_y, pb.FreeEnd.Z);
            _fDoc.Delete(pb.Id);
            pb = _fDoc.FamilyCreate.NewReferencePlane(start3, end3, XYZ.BasisZ, plan_view);
            pb.Name = "Back";
            // Front is moved in place by resetting both of its ends to min_y instead of being
            // deleted and recreated.
            plane0.BubbleEnd = new XYZ(plane0.BubbleEnd.X, min_y, plane0.BubbleEnd.Z);
            plane0.FreeEnd = new XYZ(plane0.FreeEnd.X, min_y, plane0.FreeEnd.Z);

            //find plane1 and set position
            ReferencePlane p = findElement(typeof(ReferencePlane), "Left") as ReferencePlane;
            XYZ start = new XYZ(min_x, p.BubbleEnd.Y, p.BubbleEnd.Z);
            XYZ end = new XYZ(min_x, p.FreeEnd.Y, p.FreeEnd.Z);
            _fDoc.Delete(p.Id);
            p = _fDoc.FamilyCreate.NewReferencePlane(start, end, XYZ.BasisZ, plan_view);
            p.Name = "Left";

            ReferencePlane pr = findElement(typeof(ReferencePlane), "Right") as ReferencePlane;
            XYZ start_1 = new XYZ(max_x, pr.BubbleEnd.Y, pr.BubbleEnd.Z);
            XYZ end_1 = new XYZ(max_x, pr.FreeEnd.Y, pr.FreeEnd.Z);
            _fDoc.Delete(pr.Id);
            pr = _fDoc.FamilyCreate.NewReferencePlane(start_1, end_1, XYZ.BasisZ, plan_view);
            pr.Name = "Right";
        }


        /// <summary>
        /// Extrudes the RHS profile from a sketch plane built on the plane named "Reference Plane",
        /// using a fixed height. That height is 2500 for metric, and 98.4252 otherwise, which is
        /// the same length in inches. The solid is then shifted in Y so that its lowest face meets
        /// the lowest collected point.
        /// </summary>
        private Extrusion CreateSolid(dynamic section)
        {
            // Create profile
            CurveArrArray baseProfile = CreateProfileRHSShape(section);

            ReferencePlane plane = findElement(typeof(ReferencePlane), "Reference Plane") as ReferencePlane;
            SketchPlane pSketchPlane = SketchPlane.Create(_fDoc, plane.GetPlane());

            double height = ConvertValue((UnitSystem == "metric") ? 2500: 98.4252, 0);
            bool isSolid = true;
            Extrusion pBox = _fDoc.FamilyCreate.NewExtrusion(isSolid, baseProfile, pSketchPlane, height);

            ElementId ownerViewId = pBox.OwnerViewId; // may be ElementId.InvalidElementId
            View v = _fDoc.GetElement(ownerViewId) as View;
            // With no owner view, get_BoundingBox receives a null view and returns the model
            // bounding box.
            BoundingBoxXYZ curBb = pBox.get_BoundingBox(v);
            XYZ minima = curBb.Min;
            double minYOfBeam = minima.Y;
            // The minimum is turned back into section units and rounded to two decimals.
            // ConvertValue is then applied again for the move, so the shift can differ from the
            // raw minimum by that rounding.
            minYOfBeam = Math.Round(minYOfBeam / this.ConversionFactor, 2);

            var point = section["aux"]["centroid_point"];

            // Moves the extrusion along Y only, its minimum onto the Front plane at the lowest Y of
            // the points; X and Z are left as built.
            XYZ translation = new XYZ(0, pts.Min(p => p.Y) - ConvertValue(minYOfBeam, 0), 0);
            ElementTransformUtils.MoveElement(_fDoc, pBox.Id, translation);
            
            return pBox;
        }

        /// <summary>
        /// Builds the profile as an outer rectangle spanning the extremes of the collected points.
        /// When t is positive it adds an inner rectangle inset by t. Each loop is a closed chain of
        /// four lines.
        /// </summary>
        private CurveArrArray CreateProfileRHSShape(dynamic section)
        {

            string unit_system = "metric";

            var aux = section.aux;
            // This local copy holds the same points that AddReferencePlanes stored in the points
            // field.
            XYZ[] pts = points.ToArray();
            double py0 = (from p in pts select p.Y).Min();
            double py1 = (from p in pts select p.Y).Max();
            double px0 = (from p in pts select p.X).Min();
            double px1 = (from p in pts select p.X).Max();


            double clear_cover = 3.24;

            int total_off_points = 5 - 1;

            // Draw Lines
            CurveArray curveArray = _rvtApp.Create.NewCurveArray();
            XYZ[] points_array = new XYZ[]
            {
                new XYZ(px0, py1, 0.0),
                new XYZ(px0, py0, 0.0),
                new XYZ(px1, py0, 0.0),
                new XYZ(px1, py1, 0.0),
                new XYZ(px0, py1, 0.0)
            };

            // Five corners with the first one repeated give four edges, and the repeat closes the
            // loop. With X from -100 to 100, Y from -150 to 150 and t = 10, the inner loop spans
            // -90 to 90 and -140 to 140.
            total_off_points = points_array.Length - 1;

            for (int i = 0; i < total_off_points; i++)
            {
                Line line = Line.CreateBound(points_array[i], points_array[i + 1]);
                curveArray.Append(line);
            }

            // The inner loop is the outer rectangle inset by t on every side. If the section gives
            // no t, it stays 0 and the profile keeps the outer loop alone. 2t must be smaller than
            // both width and depth to keep the inner loop inside.
            XYZ[] points_array_1 = new XYZ[]
            {
                    new XYZ(px0 + t, py1 - t, 0.0),
                    new XYZ(px0 +  t, py0 + t, 0.0),
                    new XYZ(px1 - t, py0 + t, 0.0),
                    new XYZ(px1 - t, py1 - t, 0.0),
                    new XYZ(px0 + t, py1 - t, 0.0)
            };

            total_off_points = points_array_1.Length - 1;

            // Draw Lines
            CurveArray curveArray2 = this._rvtApp.Create.NewCurveArray();
            for (int k = 0; k < total_off_points; k++)
            {
                Line line3 = Line.CreateBound(points_array_1[k], points_array_1[k + 1]);
                curveArray2.Append(line3);
            }
            CurveArrArray curveArrArray = _rvtApp.Create.NewCurveArrArray();
            curveArrArray.Append(curveArray);
            if (t > 0)
            {
                curveArrArray.Append(curveArray2);
            }
            return curveArrArray;
        }

        /// <summary>
        /// Locks the extrusion's top face to the Upper Ref. Level and its bottom face to the Lower
        /// Ref. Level in the Front view, so the column height follows the two levels.
        /// </summary>
        private void AddAlignments(Extrusion pBox)
        {

            View view_front = findElement(typeof(View), "Front") as View;
            Level level = findElement(typeof(Level), "Upper Ref. Level") as Level;
            //build first alignment
            Reference planeReference = level.GetPlaneReference();
            // On an extrusion along Z, the normal +Z selects the top cap and -Z selects the bottom
            // cap.
            PlanarFace smallFace = findFace(pBox, new XYZ(0, 0, 1));
            Reference smallfaceRef = smallFace.Reference;
            _fDoc.FamilyCreate.NewAlignment(view_front, planeReference, smallfaceRef);

            // build second alignment
            Level level2 = findElement(typeof(Level), "Lower Ref. Level") as Level;
            Reference planeReference2 = level2.GetPlaneReference();
            PlanarFace smallFace2 = findFace(pBox, new XYZ(0, 0, -1));
            Reference smallfaceRef2 = smallFace2.Reference;
            _fDoc.FamilyCreate.NewAlignment(view_front, planeReference2, smallfaceRef2);

            View planView = findElement(typeof(ViewPlan), "Lower Ref. Level") as View;
            ReferencePlane refPlaneRight = findElement(typeof(ReferencePlane), "Right") as ReferencePlane;
            ReferencePlane refPlaneLeft = findElement(typeof(ReferencePlane), "Left") as ReferencePlane;
            ReferencePlane refPlaneFront = findElement(typeof(ReferencePlane), "Front") as ReferencePlane;
            ReferencePlane refPlaneBack = findElement(typeof(ReferencePlane), "Back") as ReferencePlane;
        }

        /// <summary>
        /// Adds b, h, tb and t as length parameters in the Geometry group; the false argument makes
        /// them type parameters rather than instance parameters. It then sets them in the current
        /// type to the values Execute read.
        /// </summary>
        private void AddParameters(dynamic section)
        {
            FamilyParameter parameterb = _fDoc.FamilyManager.AddParameter("b", GroupTypeId.Geometry, SpecTypeId.Length, false);
            FamilyParameter parameterh = _fDoc.FamilyManager.AddParameter("h", GroupTypeId.Geometry, SpecTypeId.Length, false);

            FamilyParameter parametertb = _fDoc.FamilyManager.AddParameter("tb", GroupTypeId.Geometry, SpecTypeId.Length, false);
            FamilyParameter parametert = _fDoc.FamilyManager.AddParameter("t", GroupTypeId.Geometry, SpecTypeId.Length, false);

            _fDoc.FamilyManager.Set(parameterb, b);
            _fDoc.FamilyManager.Set(parameterh, h);
            _fDoc.FamilyManager.Set(parametert, t);
            _fDoc.FamilyManager.Set(parametertb, tb);
        }

        /// <summary>
        /// Adds a Left–Right dimension labelled b and a Front–Back dimension labelled h in the
        /// lower-level plan view, which ties those two parameters to the plane spacing. Only b and
        /// h are labelled here.
        /// </summary>
        private void AddDimensions()
        {

            View planView = findElement(typeof(ViewPlan), "Lower Ref. Level") as View;


            ReferencePlane lf = findElement(typeof(ReferencePlane), "Left") as ReferencePlane;
            ReferencePlane rt = findElement(typeof(ReferencePlane), "Right") as ReferencePlane;
            ReferencePlane fr = findElement(typeof(ReferencePlane), "Front") as ReferencePlane;
            ReferencePlane bk = findElement(typeof(ReferencePlane), "Back") as ReferencePlane;


            // The dimension line runs between the planes' free ends, so it lies in the lower-level
            // plan view passed as planView.
            XYZ startPoint = lf.FreeEnd;
            XYZ endPoint = rt.FreeEnd;
            Autodesk.Revit.DB.Line dimeLine1 = Autodesk.Revit.DB.Line.CreateBound(startPoint, endPoint);
            ReferenceArray refArray1 = new ReferenceArray();
            refArray1.Append(lf.GetReference());
            refArray1.Append(rt.GetReference());
            Autodesk.Revit.DB.Dimension dime1 = _fDoc.FamilyCreate.NewDimension(planView, dimeLine1, refArray1);

            // This looks up by name the parameter that AddParameters created, so AddParameters has
            // to run first.
            FamilyParameter fpb = _fDoc.FamilyManager.get_Parameter("b");
            dime1.FamilyLabel = fpb;


            startPoint = fr.FreeEnd;
            endPoint = bk.FreeEnd;
            Autodesk.Revit.DB.Line dimeLine2 = Autodesk.Revit.DB.Line.CreateBound(startPoint, endPoint);
            ReferenceArray refArray3 = new ReferenceArray();
            refArray3.Append(fr.GetReference());
            refArray3.Append(bk.GetReference());
            Autodesk.Revit.DB.Dimension dime2 = _fDoc.FamilyCreate.NewDimension(planView, dimeLine2, refArray3);

            FamilyParameter fph = _fDoc.FamilyManager.get_Parameter("h");
            dime2.FamilyLabel = fph;
        }

        /// <summary>
        /// Adds three named types with width, depth and two thickness values in millimetres, each
        /// through the five-argument addType.
        /// </summary>
        private void addTypes()
        {
            addType("600x900", 600, 900, 150, 225);
            addType("1000x300", 1000, 300, 250, 75);
            addType("600x600", 600, 600, 150, 150);
        }

        /// <summary>
        /// Creates a new type in the FamilyManager of _rvtDoc. It then sets Width, Depth, Tw and
        /// Td, converted from millimetres to feet, and skips any of these parameters that does not
        /// exist.
        /// </summary>
        private void addType(string name, double w, double d, double tw, double td)
        {

            FamilyManager familyMgr = _rvtDoc.FamilyManager;

            FamilyType newType = familyMgr.NewType(name);

            // W
            FamilyParameter paraW = familyMgr.get_Parameter("Width");
            double widthOfSectionInFeet = mmToFeet(w);
            if (null != paraW) familyMgr.Set(paraW, widthOfSectionInFeet);

            // D
            FamilyParameter paraD = familyMgr.get_Parameter("Depth");
            double depthOfSectionInFeet = mmToFeet(d);
            if (null != paraD) familyMgr.Set(paraD, depthOfSectionInFeet);

            // TW
            FamilyParameter paraTw = familyMgr.get_Parameter("Tw");
            double TwInFeet = mmToFeet(tw);
            if (null != paraTw) familyMgr.Set(paraTw, TwInFeet);

            // TD
            FamilyParameter paraTd = familyMgr.get_Parameter("Td");
            double TdInFeet = mmToFeet(td);
            if (null != paraTd) familyMgr.Set(paraTd, TdInFeet);

        }


        /// <summary>
        /// Like the five-argument overload, but it works on the family document and sets only Width
        /// and Depth.
        /// </summary>
        private void addType(string name, double w, double d)
        {

            FamilyManager familyMgr = _fDoc.FamilyManager;

            FamilyType newType = familyMgr.NewType(name);


            // W
            FamilyParameter paraW = familyMgr.get_Parameter("Width");
            double widthOfSectionInFeet = mmToFeet(w);
            if (null != paraW) familyMgr.Set(paraW, widthOfSectionInFeet);

            // D
            FamilyParameter paraD = familyMgr.get_Parameter("Depth");
            double depthOfSectionInFeet = mmToFeet(d);
            if (null != paraD) familyMgr.Set(paraD, depthOfSectionInFeet);
        }
        /// <summary>
        /// Returns the first face of the extrusion's solids whose normal nearly matches the given
        /// one and is overlapped by the line between the reference plane's two ends. If no face
        /// qualifies it returns null.
        /// </summary>
        private PlanarFace findFace(Extrusion pBox, XYZ normal, ReferencePlane refPlane)
        {
            Options opt = new Options();
            // Computing references is needed so that each face carries a Reference that
            // NewAlignment can use.
            opt.ComputeReferences = true;
            GeometryElement geoElement = pBox.get_Geometry(opt);
            foreach (GeometryObject obj in geoElement)
            {
                if (obj is Solid)
                {
                    Solid solid = obj as Solid;
                    FaceArray faces = solid.Faces;
                    foreach (Face face in faces)
                    {
                        PlanarFace pFace = (PlanarFace)face;
                        if (pFace != null && pFace.FaceNormal.IsAlmostEqualTo(normal))
                        {
                            XYZ start = refPlane.BubbleEnd;
                            XYZ end = refPlane.FreeEnd;
                            Line testLine = Line.CreateBound(start, end);
                            SetComparisonResult pResult = pFace.Intersect(testLine);
                            if (pResult == SetComparisonResult.Overlap)
                            {
                                return pFace;
                            }
                        }
                    }
                }
            }
            return null;
        }

        /// <summary>
        /// Returns the first face found whose normal nearly equals the given one, or null if none
        /// matches. With several matches, the order of the geometry decides which one comes back.
        /// </summary>
        private PlanarFace findFace(Extrusion pBox, XYZ normal)
        {
            Options opt = new Options();
            opt.ComputeReferences = true;
            GeometryElement geoElement = pBox.get_Geometry(opt);
            foreach (GeometryObject obj in geoElement)
            {
                if (obj is Solid)
                {
                    Solid solid = obj as Solid;
                    FaceArray faces = solid.Faces;
                    foreach (Face face in faces)
                    {
                        PlanarFace pFace = (PlanarFace)face;
                        if (pFace != null && pFace.FaceNormal.IsAlmostEqualTo(normal))
                        {
                            return pFace;
                        }
                    }
                }
            }
            return null;
        }

        /// <summary>
        /// Collects the family document's elements of the given class and returns the first one
        /// whose Name matches. If none matches, indexing the empty list throws
        /// ArgumentOutOfRangeException; if several share the name, collector order decides.
        /// </summary>
        private Element findElement(System.Type targetType, string targetName)
        {
            ElementArray elems = new ElementArray();
            ElementClassFilter filter = new ElementClassFilter(targetType);
            FilteredElementCollector collector = new FilteredElementCollector(_fDoc);
            collector.WherePasses(filter);
            IEnumerable<Element> named_targets =
                from element in collector
                where element.Name == targetName
                select element;
            IEnumerable<Element> target_all = from element in collector
                                                                    where element is Element
                                                                    select element;
            var target_all_array = target_all.ToList();
            var named_targets_list = named_targets.ToList();
            return named_targets_list[0];
        }

        /// <summary>
        /// There are 304.8 mm in a foot, so 600 mm becomes about 1.9685 feet.
        /// </summary>
        private double mmToFeet(double mmVal)
        {
            return (mmVal / 304.8d);

        }


        #endregion
    }
}
