/*
 * Builds a rectangular column family in an open family document from a dynamic section
 * description, then saves it as an .rfa file. Execute runs a single transaction in a fixed order.
 * It reads b and h from the first polygon's dimensions and moves the default reference planes to
 * the bounds of that polygon's points. It then extrudes the bounding rectangle of those points,
 * aligns the top and bottom faces to the two reference levels, adds length parameters and labels
 * plan dimensions with b and h. The points and pts fields carry the outline from
 * AddReferencePlanes into CreateSolid and CreateProfileRectShape, so those must run after it.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Autodesk.Revit.ApplicationServices;
using Autodesk.Revit.DB;
using Autodesk.Revit.UI;
using CreateRevitFamilies.Models;

namespace CreateRevitFamilies.RvtFamily.Type
{
    public class FamilyCreateColumnRectShape : FamilyCreateColumnBaseShape, IFamilyCreateColumnShape
    {
        /// <summary>
        /// Set by Execute from the creation model; CreateProfileRectShape uses its Create factory
        /// to build the curve arrays.
        /// </summary>
        private Autodesk.Revit.ApplicationServices.Application _rvtApp;
        /// <summary>
        /// Project document: its PathName decides where the family is saved, and the five-argument
        /// addType uses its FamilyManager.
        /// </summary>
        private Autodesk.Revit.DB.Document _rvtDoc;
        /// <summary>
        /// Family document that every geometry, parameter and dimension step below edits.
        /// </summary>
        private Autodesk.Revit.DB.Document _fDoc;
        /// <summary>
        /// Section height and width in feet, read in Execute and written to the "h" and "b"
        /// parameters by AddParameters.
        /// </summary>
        double h;
        double b;
        /// <summary>
        /// No code here assigns t, so it holds 0 when AddParameters writes it, just as tb holds its
        /// initial 0.
        /// </summary>
        double t;
        double tb = 0;
        /// <summary>
        /// Filled by AddReferencePlanes from the first polygon's outline; CreateSolid reads pts and
        /// CreateProfileRectShape reads points, and both are null until AddReferencePlanes has run.
        /// </summary>
        XYZ[] pts = null;
        List<XYZ> points = null;

        /// <summary>
        /// CalculateConversionFactor sets the ConversionFactor that CreateSolid later divides by,
        /// so the constructor must run before Execute.
        /// </summary>
        public FamilyCreateColumnRectShape(string unit_system, string family_name)
        {
            UnitSystem = unit_system;
            FamilyName = family_name;
            CalculateConversionFactor(unit_system);
        }

        public Result Execute(FamilyCreationModel familyCreationModel)
        {
            // The fields are filled here, not in the constructor, so every private helper depends
            // on Execute having started first.
            _rvtApp = familyCreationModel.RevitApp;
            Autodesk.Revit.DB.Document _rvtDoc = familyCreationModel.RevitDoc;
            Autodesk.Revit.DB.Document _fDoc = familyCreationModel.FamilyDoc;
            dynamic Section = familyCreationModel.Section;

            // The locals above shadow the fields; copying them across lets the helpers reach both
            // documents.
            this._rvtDoc = _rvtDoc;
            this._fDoc = _fDoc;
            this.FamilyDoc = _fDoc;

            List<string> _ReMark = new List<string>();

            string _filepath = "";
            string _filename = FamilyName;
            // The family is saved next to the project, where MakeFamily loads it from.
            _filepath = System.IO.Path.GetDirectoryName(_rvtDoc.PathName) + "\\" + _filename + ".rfa";

            // Every family edit up to Commit happens in this one transaction, since Revit rejects
            // document changes made outside one.
            Transaction trans = new Transaction(_fDoc, "Create Sectional Family");
            trans.Start();

            // Section is indexed by string keys and list positions, and leaf values are read
            // through .Value; only the first polygon's "b" and "h" entries are used.
            var aux = Section["aux"];
            var polygons = aux["polygons"];
            var dimensions = polygons[0]["dimensions"];
            b = mmToFeet(dimensions["b"]["value"].Value);
            h = mmToFeet(dimensions["h"]["value"].Value);
            
            // Must come before CreateSolid, because it fills points and pts, which the extrusion
            // profile and its shift are computed from.
            AddReferencePlanes(Section);

            Extrusion oSolidExtrusionRec = CreateSolid(Section);
            AddAlignments(oSolidExtrusionRec);

            // Must come before AddDimensions, which looks up "b" and "h" by name to label the
            // dimensions.
            AddParameters(Section);

            AddDimensions();

            // The transaction is committed before SaveAs, because Revit does not save a document
            // while a transaction is open.
            trans.Commit();

            _fDoc.SaveAs(_filepath);

            return Result.Succeeded;
        }

        /// <summary>
        /// Takes the first polygon's outline points, then puts the Center, Front, Back, Left and
        /// Right planes on the bounds and midlines of those points in the "Lower Ref. Level" plan
        /// view.
        /// </summary>
        private void AddReferencePlanes(dynamic section)
        {
            var aux = section["aux"];
            var polygons = aux["polygons"];
            var dimensions = polygons[0]["dimensions"];
            points = new List<XYZ>();
            int i = 1;

            foreach (var polygon in aux["polygons"])
            {
                // The counter limits reading to the first polygon; later polygons are iterated but
                // ignored.
                if (i == 1)
                {
                    foreach (var point in polygon["points_centroid_shifted"])
                    {
                        // Only points tagged "regular" or "filletStartEnd" in their third slot are
                        // kept; Z is fixed at 0 because the outline is a plan profile.
                        if (point[2] == "regular" || point[2] == "filletStartEnd")
                        {
                            points.Add(new XYZ(ConvertValue(point[0].Value), ConvertValue(point[1].Value), 0));
                        }
                    }
                }
                i++;
            }

            pts = points.ToArray();

            View oPlanView = findElement(typeof(ViewPlan), "Lower Ref. Level") as View;
            // If no point passed the filter, Min and Max throw InvalidOperationException on the
            // empty sequence.
            double yMin = pts.Select(p => p.Y).Min();
            double yMax = pts.Select(p => p.Y).Max();
            double xMin = pts.Select(p => p.X).Min();
            double xMax = pts.Select(p => p.X).Max();

            ReferencePlane rp = findElement(typeof(ReferencePlane), "Center (Front/Back)") as ReferencePlane;
            
            // The new plane is placed midway between yMin and yMax, where Front and Back go below.
            XYZ rpCenterBubbleEnd = new XYZ(rp.BubbleEnd.X, (yMax + yMin) / 2, rp.BubbleEnd.Z);    
            XYZ rpCenterFreeEnd = new XYZ(rp.FreeEnd.X, (yMax + yMin) / 2, rp.FreeEnd.Z);

            // Each replaced plane is recreated with the old ends' X or Y and Z and given back its
            // name, so later lookups by name find the new element; the BasisZ cut vector makes it
            // vertical through the line between its ends.
            _fDoc.Delete(rp.Id);
            rp = _fDoc.FamilyCreate.NewReferencePlane(rpCenterBubbleEnd, rpCenterFreeEnd, XYZ.BasisZ, oPlanView);
            rp.Name = "Center (Front/Back)";

            //Center Left/Right

            ReferencePlane oRefPlaneCenterLR = findElement(typeof(ReferencePlane), "Center (Left/Right)") as ReferencePlane;

            // Midline in X, e.g. xMin -1 and xMax 1 give a Center (Left/Right) plane at X = 0.
            XYZ rpCenterL = new XYZ((xMax+xMin)/2, oRefPlaneCenterLR.BubbleEnd.Y, oRefPlaneCenterLR.BubbleEnd.Z);
            XYZ rp2CenterL = new XYZ((xMax + xMin) / 2, oRefPlaneCenterLR.FreeEnd.Y, oRefPlaneCenterLR.FreeEnd.Z);

            _fDoc.Delete(oRefPlaneCenterLR.Id);
            oRefPlaneCenterLR = _fDoc.FamilyCreate.NewReferencePlane(rpCenterL, rp2CenterL, XYZ.BasisZ, oPlanView);
            oRefPlaneCenterLR.Name = "Center (Left/Right)";

            //Find Reference Planes

            ReferencePlane oRefPlaneFront = findElement(typeof(ReferencePlane), "Front") as ReferencePlane;
            ReferencePlane Refplaneback = findElement(typeof(ReferencePlane), "Back") as ReferencePlane;
            // Back is rebuilt at yMax, the largest Y of the outline.
            XYZ min = new XYZ(Refplaneback.BubbleEnd.X, yMax, Refplaneback.BubbleEnd.Z);
            XYZ max = new XYZ(Refplaneback.FreeEnd.X, yMax, Refplaneback.FreeEnd.Z);

            _fDoc.Delete(Refplaneback.Id);
            Refplaneback = _fDoc.FamilyCreate.NewReferencePlane(min, max, XYZ.BasisZ, oPlanView);
            Refplaneback.Name = "Back";

            // Front is not deleted but moved in place to yMin by rewriting both ends.
            oRefPlaneFront.BubbleEnd = new XYZ(oRefPlaneFront.BubbleEnd.X, yMin, oRefPlaneFront.BubbleEnd.Z);
            oRefPlaneFront.FreeEnd = new XYZ(oRefPlaneFront.FreeEnd.X, yMin, oRefPlaneFront.FreeEnd.Z);
            ReferencePlane oRefPlaneLeftRef = findElement(typeof(ReferencePlane), "Left") as ReferencePlane;

            // Left goes to xMin and Right to xMax, so the Left–Right and Front–Back spacings equal
            // the outline's width and depth.
            XYZ minL = new XYZ(xMin, oRefPlaneLeftRef.BubbleEnd.Y, oRefPlaneLeftRef.BubbleEnd.Z);
            XYZ maxL = new XYZ(xMin, oRefPlaneLeftRef.FreeEnd.Y, oRefPlaneLeftRef.FreeEnd.Z);

            _fDoc.Delete(oRefPlaneLeftRef.Id);
            oRefPlaneLeftRef = _fDoc.FamilyCreate.NewReferencePlane(minL, maxL, XYZ.BasisZ, oPlanView);
            oRefPlaneLeftRef.Name = "Left";

            ReferencePlane oRefPlaneRightRef = findElement(typeof(ReferencePlane), "Right") as ReferencePlane;
            XYZ minR = new XYZ(xMax, oRefPlaneRightRef.BubbleEnd.Y, oRefPlaneRightRef.BubbleEnd.Z);
            XYZ maxR = new XYZ(xMax, oRefPlaneRightRef.FreeEnd.Y, oRefPlaneRightRef.FreeEnd.Z);
            _fDoc.Delete(oRefPlaneRightRef.Id);
            oRefPlaneRightRef = _fDoc.FamilyCreate.NewReferencePlane(minR, maxR, XYZ.BasisZ, oPlanView);
            oRefPlaneRightRef.Name = "Right";
        }

        /// <summary>
        /// Extrudes the rectangular profile from the plane named "Reference Plane" and shifts it in
        /// Y so its lowest edge meets the lowest outline point; the extrusion is returned for
        /// AddAlignments.
        /// </summary>
        private Extrusion CreateSolid(dynamic section)
        {
            CurveArrArray curveArrArray = CreateProfileRectShape(section);
            ReferencePlane oRefPlane = findElement(typeof(ReferencePlane), "Reference Plane") as ReferencePlane;

            SketchPlane pSketch = SketchPlane.Create(_fDoc, oRefPlane.GetPlane());

            // Metric families use 4000 and others 157.4803, both passed through the two-argument
            // ConvertValue to get the extrusion depth.
            double height = ConvertValue(UnitSystem == "metric" ? 4000 : 157.4803, 0);
            bool isSolid = true;
            Extrusion pBox = _fDoc.FamilyCreate.NewExtrusion(isSolid, curveArrArray, pSketch, height);

            //MoveElement
            var viewId = pBox.OwnerViewId;
            var view = (View)_fDoc.GetElement(viewId);
            // The box is measured in the extrusion's owner view, so its Y reflects that view's
            // placement of the element.
            BoundingBoxXYZ boundingBox = pBox.get_BoundingBox(view);
            XYZ pmin = boundingBox.Min;
            // The lowest Y of the box in its owner view is treated as the base offset. The box is
            // then shifted so that it lies on the Front plane, at the lowest Y of the points.
            double zmin = pmin.Y;
            // The offset goes back to rounded model units, because ConvertValue converts it again
            // below.
            zmin = Math.Round(zmin / ConversionFactor, 2);
            var aux = section["aux"];

            var point = aux["centroid_point"];
            // Example: lowest outline Y -0.5 and a converted offset of 0.2 give a displacement of
            // (0, -0.7, 0), moving the box's low edge down to -0.5.
            XYZ disp = new XYZ(0, pts.Min(p => p.Y) - ConvertValue(zmin, 0), 0);

            ElementTransformUtils.MoveElement(_fDoc, pBox.Id, disp);

            return pBox;
        }


        /// <summary>
        /// Returns one closed loop, the axis-aligned rectangle around all outline points, so
        /// fillets or notches in the outline do not shape the solid.
        /// </summary>
        private CurveArrArray CreateProfileRectShape(dynamic section)
        {
            string unit_system = "metric";
            double height = 3.24;
            var aux = section["aux"];
            XYZ[] ptsp = points.ToArray();
            double ymin = ptsp.Select(p => p.Y).Min();
            double ymax = ptsp.Select(p => p.Y).Max();
            double xmin = ptsp.Select(p => p.X).Min();
            double xmax = ptsp.Select(p => p.X).Max();
            int n;
            // The corners run counter-clockwise from top-left and repeat the first, e.g. xmin -1,
            // xmax 1, ymin -2, ymax 2 gives (-1,2),(-1,-2),(1,-2),(1,2),(-1,2).
            var pntsX = new []
                {      
                    new XYZ(xmin, ymax, 0),
                    new XYZ(xmin, ymin, 0),
                    new XYZ(xmax, ymin, 0),
                    new XYZ(xmax, ymax, 0),
                    new XYZ(xmin, ymax, 0)
                };
            // Five corners make four edges; each edge joins corner i to i+1, closing back at the
            // start.
            n = pntsX.Length - 1;

            CurveArray arrLines = _rvtApp.Create.NewCurveArray();
            // If all points share an X or a Y, an edge has zero length and Line.CreateBound
            // rejects it.
            for (int i = 0; i < n; i++)
            {
                Line oLine = Line.CreateBound(pntsX[i], pntsX[i + 1]);
                arrLines.Append(oLine);
            }
            
            // The single rectangle is the only loop, so the extrusion has no holes.
            CurveArrArray oProfile = _rvtApp.Create.NewCurveArrArray();
            oProfile.Append(arrLines);

            return oProfile;
        }
        /// <summary>
        /// Locks the extrusion's top face to "Upper Ref Level" and its bottom face to "Lower Ref.
        /// Level" in the "Front" view.
        /// </summary>
        private void AddAlignments(Extrusion pBox)
        {
            View view = findElement(typeof(View), "Front") as View;

            //Align Top levels
            Level oLevelTop = findElement(typeof(Level), "Upper Ref Level") as Level;

            Reference refLevelTop = oLevelTop.GetPlaneReference();
            // A straight extrusion along Z has one face with normal +Z and one with -Z; if
            // findFace returns null, reading Reference throws.
            PlanarFace pFaceHandle = findFace(pBox, new XYZ(0, 0, 1));
            Reference pfRef = pFaceHandle.Reference;

            _fDoc.FamilyCreate.NewAlignment(view, refLevelTop, pfRef);

            //Align Bottom level
            Level oLevelBase = findElement(typeof(Level), "Lower Ref. Level") as Level;

            Reference refLevelBase = oLevelBase.GetPlaneReference();
            pFaceHandle = findFace(pBox, new XYZ(0, 0, -1));
            pfRef = pFaceHandle.Reference;

            _fDoc.FamilyCreate.NewAlignment(view, refLevelBase, pfRef);

            View oPlanView = findElement(typeof(ViewPlan), "Lower Ref. Level") as View;

            ReferencePlane oRefPlaneRight = findElement(typeof(ReferencePlane), "Right") as ReferencePlane;
            ReferencePlane oRefPlaneLeft = findElement(typeof(ReferencePlane), "Left") as ReferencePlane;
            ReferencePlane oRefPlaneFront = findElement(typeof(ReferencePlane), "Front") as ReferencePlane;
            ReferencePlane oRefPlaneBack = findElement(typeof(ReferencePlane), "Back") as ReferencePlane;
        }

        /// <summary>
        /// Creates b, h, tb and t as type parameters of length in the Geometry group and writes
        /// their values in feet to the current family type.
        /// </summary>
        private void AddParameters(dynamic section)
        {


            // AddParameter fails if a parameter of that name already exists in the family.
            FamilyParameter familyParameterb = _fDoc.FamilyManager.AddParameter("b", GroupTypeId.Geometry,
                                    SpecTypeId.Length, false);
            FamilyParameter familyParameterh = _fDoc.FamilyManager.AddParameter("h", GroupTypeId.Geometry,
                                    SpecTypeId.Length, false);
            FamilyParameter familyParametertb = _fDoc.FamilyManager.AddParameter("tb", GroupTypeId.Geometry,
                                    SpecTypeId.Length, false);
            FamilyParameter familyParametert = _fDoc.FamilyManager.AddParameter("t", GroupTypeId.Geometry,
                                    SpecTypeId.Length, false);

            _fDoc.FamilyManager.Set(familyParameterb, this.b);
            _fDoc.FamilyManager.Set(familyParameterh, this.h);
            _fDoc.FamilyManager.Set(familyParametert, this.t);
            _fDoc.FamilyManager.Set(familyParametertb, this.tb);

        }

        /// <summary>
        /// Adds two dimensions in the "Lower Ref. Level" plan: Left to Right labelled "b", and
        /// Front to Back labelled "h".
        /// </summary>
        private void AddDimensions()
        {
            View view = findElement(typeof(ViewPlan), "Lower Ref. Level") as View;
            ReferencePlane oRefPlaneLeft = (findElement(typeof(ReferencePlane), "Left")) as ReferencePlane;
            ReferencePlane oRefPlaneRight = (findElement(typeof(ReferencePlane), "Right")) as ReferencePlane;

            ReferencePlane oRefPlaneFront = (findElement(typeof(ReferencePlane), "Front")) as ReferencePlane;
            ReferencePlane oRefPlaneBack = (findElement(typeof(ReferencePlane), "Back")) as ReferencePlane;
            XYZ ptsL = oRefPlaneLeft.FreeEnd;
            XYZ ptsR = oRefPlaneRight.FreeEnd;

            // The dimension line joins the two planes' free ends; it must not be zero-length, so
            // Left and Right cannot coincide.
            Line line1 = Line.CreateBound(ptsL, ptsR);
            ReferenceArray rArray1 = new ReferenceArray();
            rArray1.Append(oRefPlaneLeft.GetReference());
            rArray1.Append(oRefPlaneRight.GetReference());
            Dimension p1 = _fDoc.FamilyCreate.NewDimension(view, line1, rArray1);
            FamilyParameter paramB = _fDoc.FamilyManager.get_Parameter("b");
            // Labelling binds the parameter to this dimension, so the value of b drives the
            // distance between Left and Right.
            p1.FamilyLabel = paramB;

            XYZ ptsF = oRefPlaneFront.FreeEnd;
            XYZ ptsB = oRefPlaneBack.FreeEnd;

            Line line2 = Line.CreateBound(ptsF, ptsB);
            ReferenceArray rArray2 = new ReferenceArray();
            rArray2.Append(oRefPlaneFront.GetReference());
            rArray2.Append(oRefPlaneBack.GetReference());

            Dimension p2 = _fDoc.FamilyCreate.NewDimension(view, line2, rArray2);
            FamilyParameter paramH = _fDoc.FamilyManager.get_Parameter("h");
            p2.FamilyLabel = paramH;
        }

        /// <summary>
        /// Adds three named types in millimetres, each with width, depth and two thickness values.
        /// </summary>
        private void addTypes()
        {
            addType("600x900", 600, 900, 150, 225);
            addType("1000x300", 1000, 300, 250, 75);
            addType("600x600", 600, 600, 150, 150);
        }
        /// <summary>
        /// Creates a type in the project document's FamilyManager and sets Width, Depth, Tw and Td,
        /// each converted by mmToFeet, where the family has them.
        /// </summary>
        private void addType(string name, double w, double d, double tw, double td)
        {
            FamilyManager fm = _rvtDoc.FamilyManager;
            // NewType makes the new type current, so each Set below writes to this type.
            FamilyType ft = fm.NewType(name);
            

            FamilyParameter fpwidth_top = fm.get_Parameter("Width");
            double wtop = mmToFeet(w);
            
            // A parameter the family lacks is skipped, not created.
            if (fpwidth_top != null)
            {
                fm.Set(fpwidth_top, wtop);
            }

            FamilyParameter fpdepth_top = fm.get_Parameter("Depth");
            double dtop = mmToFeet(d);
          
            if (fpdepth_top != null)
            {
                fm.Set(fpdepth_top, dtop);
            }
            FamilyParameter fpwidth1 = fm.get_Parameter("Tw");
            double wBottom = mmToFeet(tw);
            if (fpwidth1 != null)
            {
                fm.Set(fpwidth1, wBottom);
            }
            FamilyParameter fpwidth2 = fm.get_Parameter("Td");
            double dBottom = mmToFeet(td);
            if (fpwidth2 != null)
            {
                fm.Set(fpwidth2, dBottom);
            }

            return;
        }
        /// <summary>
        /// Same as the overload above on the family document, for Width and Depth only.
        /// </summary>
        private void addType(string name, double w, double d)
        {
            FamilyManager fm = _fDoc.FamilyManager;
            FamilyType ft = fm.NewType(name);

            FamilyParameter fpwidth_top = fm.get_Parameter("Width");
            double wtop = mmToFeet(w);
            if (fpwidth_top != null)
            {
                 fm.Set(fpwidth_top, wtop);
            }

            FamilyParameter fpdepth_top = fm.get_Parameter("Depth");
            double dtop = mmToFeet(d);
            if (fpdepth_top != null)
            {
                fm.Set(fpdepth_top, dtop);
            }
        }
       
        /// <summary>
        /// Returns the first face whose normal matches and that fully contains the line between
        /// refPlane's ends, or null.
        /// </summary>
        private PlanarFace findFace(Extrusion pBox, XYZ normal, ReferencePlane refPlane)
        {
            Options opt = new Options();
            // References are only attached to the geometry when ComputeReferences is set;
            // NewAlignment needs them.
            opt.ComputeReferences = true;

            GeometryElement objElem = pBox.get_Geometry(opt);
            foreach (GeometryObject objSub in objElem)
            {
                if (objSub is Solid)
                {
                    Solid s = objSub as Solid;
                    FaceArray faceArray = s.Faces;
                    foreach (Face e in faceArray)
                    {
                        PlanarFace f = (PlanarFace)e;
                        if ((f != null))
                        {
                            if ((f.FaceNormal.IsAlmostEqualTo(normal)))
                            {
                                //Align the top plane with center plane
                                XYZ pnt1 = refPlane.BubbleEnd;
                                XYZ pnt2 = refPlane.FreeEnd;
                                Line l = Line.CreateBound(pnt1, pnt2);
                                // Subset means the whole line lies on the face, i.e. the reference
                                // plane passes through that face.
                                if (f.Intersect(l) == SetComparisonResult.Subset)
                                    return f;
                            }
                        }
                    }
                }
            }
            return null;
        }
        
        /// <summary>
        /// Returns the first planar face whose normal nearly equals the given vector, or null when
        /// none does.
        /// </summary>
        private PlanarFace findFace(Extrusion pBox, XYZ normal)
        {
            Options opt = new Options();
            opt.ComputeReferences = true;

            GeometryElement objElem = pBox.get_Geometry(opt);
            foreach (GeometryObject objSub in objElem)
            {
                if (objSub is Solid)
                {
                    Solid s = objSub as Solid;
                    FaceArray faceArray = s.Faces;
                    foreach (Face e in faceArray)
                    {
                        PlanarFace f = (PlanarFace)e;
                        if ((f != null))
                        {
                            if ((f.FaceNormal.IsAlmostEqualTo(normal)))
                            {
                                return f;
                            }
                        }
                    }
                }
            }
            return null;
        }
    }
}
