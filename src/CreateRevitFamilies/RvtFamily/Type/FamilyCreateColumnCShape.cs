/*
 * Builds and saves a column family from a dynamic section object. Execute reads six sizes (TFw,
 * TFt, BFw, BFt, h, Wt) from the first polygon's dimensions and converts them with the base
 * class's ConvertValue. Then, in one transaction on the family document, it moves the template
 * reference planes, extrudes the profile, aligns the top and bottom faces to the reference levels,
 * adds length parameters and labels dimensions with them. The steps share state through fields:
 * AddReferencePlanes fills pts and points, which CreateSolid and CreateProfileCShape read, and
 * AddDimensions finds planes and parameters by the names given earlier, so the call order in
 * Execute must be kept. After the commit, the family is saved as an .rfa next to the project
 * document.
 */
namespace CreateRevitFamilies.RvtFamily.Type
{
    using Autodesk.Revit.DB;
    using CreateRevitFamilies.Models;
    using CreateRevitFamilies.RvtFamily;
    using System;
    using System.Collections.Generic;
    using System.Linq;

    /// <summary>
    /// Creates a column family with a C-shaped section
    /// </summary>
    public class FamilyCreateColumnCShape :
       FamilyCreateColumnBaseShape, IFamilyCreateColumnShape
    {
        /// <summary>
        /// Set at the start of Execute. _fDoc is the family being built, while _rvtDoc is used only
        /// for its PathName and by the five-argument addType.
        /// </summary>
        private Autodesk.Revit.ApplicationServices.Application _rvtApp;
        private Autodesk.Revit.DB.Document _rvtDoc;
        private Autodesk.Revit.DB.Document _fDoc;

        /// <summary>
        /// Section sizes in converted units, set in Execute before any helper runs.
        /// AddReferencePlanes uses TFt and Wt for the offset planes, and AddParameters writes all
        /// six into the family.
        /// </summary>
        private Double h;
        private Double TFw;
        private Double TFt;
        private Double Wt;
        private Double BFt;
        private Double BFw = 0;

        /// <summary>
        /// Both hold the same converted profile vertices in the same order and are filled by
        /// AddReferencePlanes. The array feeds the min/max values and the vertex count, and the
        /// list supplies the segment endpoints.
        /// </summary>
        private XYZ[] pts = null;
        private List<XYZ> points = null;

        /// <summary>
        /// constructor for culture units and family name
        /// </summary>
        /// <param name="unit_system"></param>
        /// <param name="family_name"></param>
        public FamilyCreateColumnCShape(string unit_system, string family_name)
        {
            UnitSystem = unit_system;
            FamilyName = family_name;

            // Computed here so ConversionFactor is set before CreateSolid divides by it.
            CalculateConversionFactor(unit_system);
        }

        /// <summary>
        /// class program entry point
        /// </summary>
        /// <returns></returns>
        public Autodesk.Revit.UI.Result Execute(FamilyCreationModel familyCreationModel)
        {
            _rvtApp = familyCreationModel.RevitApp;
            _rvtDoc = familyCreationModel.RevitDoc;
            _fDoc = familyCreationModel.FamilyDoc;
            dynamic section = familyCreationModel.Section;
            FamilyDoc = _fDoc;
            var output = new List<string>();
            string family_file_name;

            string family_name = FamilyName;
            // The .rfa is written into the folder of the project document and named after
            // FamilyName.
            family_file_name = System.IO.Path.GetDirectoryName(_rvtDoc.PathName) + "\\" + family_name + ".rfa";

            #region Create Family

            // Every edit below happens inside this one transaction, which must be committed before
            // SaveAs, since Revit does not save a document while a transaction is open.
            Transaction tx = new Transaction(_fDoc);
            tx.Start("Create Sectional Family");

            // The sizes come only from the first polygon, although AddReferencePlanes gathers
            // vertices from every polygon.
            dynamic profile = section.aux["polygons"][0];
            dynamic dimensions = profile["dimensions"];

            TFw = ConvertValue(dimensions["TFw"]["value"].Value);
            TFt = ConvertValue(dimensions["TFt"]["value"].Value);
            BFw = ConvertValue(dimensions["BFw"]["value"].Value);
            BFt = ConvertValue(dimensions["BFt"]["value"].Value);
            h = ConvertValue(dimensions["h"]["value"].Value);
            Wt = ConvertValue(dimensions["Wt"]["value"].Value);


            // Must run before CreateSolid because it fills pts and points, from which the profile
            // and the move of the solid are built.
            AddReferencePlanes(section);

            Extrusion pBox = CreateSolid(section);

            // Needs the extrusion from CreateSolid to pick its top and bottom faces.
            AddAlignments(pBox);

            AddParameters(section);

            // Runs after AddParameters because each dimension label is looked up by parameter
            // name.
            AddDimensions();

            tx.Commit();

            _fDoc.SaveAs(family_file_name);

            #endregion Create Family

            return Autodesk.Revit.UI.Result.Succeeded;
        }

        /// <summary>
        /// Adds reference planes into the family
        /// </summary>
        /// <param name="section"></param>
        private void AddReferencePlanes(dynamic section)
        {
            dynamic profile = section.aux["polygons"][0];
            dynamic dimensions = profile["dimensions"];
            points = new List<XYZ>();

            double min_y, max_y, min_x, max_x;

            // Vertices from all polygons are merged into one list in their given order. Only
            // points tagged "regular" or "filletStartEnd" are kept, so points with any other tag
            // are left out of the outline.
            foreach (dynamic polygon in section.aux["polygons"])
            {
                foreach (dynamic point in polygon["points_centroid_shifted"])
                {
                    if (point[2] == "regular" || point[2] == "filletStartEnd")
                    {
                        points.Add(new XYZ(ConvertValue(point[0].Value), ConvertValue(point[1].Value), 0));
                    }
                }
            }

            pts = points.ToArray();

            // Example: vertices with Y from -0.5 to 0.5 give min_y -0.5 and max_y 0.5, which puts
            // the new Center (Front/Back) plane at Y 0.
            min_y = pts.Select(p => p.Y).Min();
            max_y = pts.Select(p => p.Y).Max();

            min_x = pts.Select(p => p.X).Min();
            max_x = pts.Select(p => p.X).Max();

            // Every new reference plane is created in the Lower Ref. Level plan view.
            View lvl_view = findElement(typeof(ViewPlan), "Lower Ref. Level") as View;
            ReferencePlane cfb_pre = findElement(typeof(ReferencePlane), "Center (Front/Back)") as ReferencePlane;
            // The Y of the new plane is the mean of min_y and max_y. X and Z are copied from the
            // template plane so its length and level stay the same.
            XYZ rPoint = new XYZ(cfb_pre.BubbleEnd.X, (max_y + min_y) / 2d, cfb_pre.BubbleEnd.Z);
            XYZ lPoint = new XYZ(cfb_pre.FreeEnd.X, (max_y + min_y) / 2d, cfb_pre.FreeEnd.Z);
            // The template plane is deleted and a new one is made at the new position under the
            // same name, so later lookups by that name target the new plane.
            _fDoc.Delete(cfb_pre.Id);
            ReferencePlane cfb = _fDoc.FamilyCreate.NewReferencePlane(rPoint, lPoint, XYZ.BasisZ, lvl_view);
            cfb.Name = "Center (Front/Back)";

            ReferencePlane clr_pre = findElement(typeof(ReferencePlane), "Center (Left/Right)") as ReferencePlane;
            // Center (Left/Right) is rebuilt the same way at the mean X, keeping the template's Y
            // and Z ends.
            rPoint = new XYZ((max_x + min_x) / 2d, clr_pre.BubbleEnd.Y, clr_pre.BubbleEnd.Z);
            lPoint = new XYZ((max_x + min_x) / 2d, clr_pre.FreeEnd.Y, clr_pre.FreeEnd.Z);
            _fDoc.Delete(clr_pre.Id);
            ReferencePlane clr = _fDoc.FamilyCreate.NewReferencePlane(rPoint, lPoint, XYZ.BasisZ, lvl_view);
            clr.Name = "Center (Left/Right)";

            ReferencePlane b_pre = findElement(typeof(ReferencePlane), "Back") as ReferencePlane;
            // Back is rebuilt on max_y.
            rPoint = new XYZ(b_pre.BubbleEnd.X, max_y, b_pre.BubbleEnd.Z);
            lPoint = new XYZ(b_pre.FreeEnd.X, max_y, b_pre.FreeEnd.Z);
            _fDoc.Delete(b_pre.Id);
            ReferencePlane b = _fDoc.FamilyCreate.NewReferencePlane(rPoint, lPoint, XYZ.BasisZ, lvl_view);
            b.Name = "Back";

            ReferencePlane f = findElement(typeof(ReferencePlane), "Front") as ReferencePlane;
            // Front is not deleted but moved in place by setting both ends to min_y, so it keeps
            // its element id.
            f.BubbleEnd = new XYZ(f.BubbleEnd.X, min_y, f.BubbleEnd.Z);
            f.FreeEnd = new XYZ(f.FreeEnd.X, min_y, f.FreeEnd.Z);

            // OffsetH is placed TFt below Back in Y, using the ends of the new Back. Example:
            // max_y 0.5 and TFt 0.05 put it at Y 0.45.
            rPoint = new XYZ(b.BubbleEnd.X, b.BubbleEnd.Y - TFt, b.BubbleEnd.Z);
            lPoint = new XYZ(b.FreeEnd.X, b.FreeEnd.Y - TFt, b.FreeEnd.Z);
            ReferencePlane offsetH = _fDoc.FamilyCreate.NewReferencePlane(rPoint, lPoint, XYZ.BasisZ, lvl_view);
            offsetH.Name = "OffsetH";

            ReferencePlane l_pre = findElement(typeof(ReferencePlane), "Left") as ReferencePlane;
            // Left and Right are rebuilt at min_x and max_x with the template's Y and Z ends.
            rPoint = new XYZ(min_x, l_pre.BubbleEnd.Y, l_pre.BubbleEnd.Z);
            lPoint = new XYZ(min_x, l_pre.FreeEnd.Y, l_pre.FreeEnd.Z);
            _fDoc.Delete(l_pre.Id);
            ReferencePlane l = _fDoc.FamilyCreate.NewReferencePlane(rPoint, lPoint, XYZ.BasisZ, lvl_view);
            l.Name = "Left";

            ReferencePlane r_pre = findElement(typeof(ReferencePlane), "Right") as ReferencePlane;
            rPoint = new XYZ(max_x, r_pre.BubbleEnd.Y, r_pre.BubbleEnd.Z);
            lPoint = new XYZ(max_x, r_pre.FreeEnd.Y, r_pre.FreeEnd.Z);
            _fDoc.Delete(r_pre.Id);
            ReferencePlane r = _fDoc.FamilyCreate.NewReferencePlane(rPoint, lPoint, XYZ.BasisZ, lvl_view);
            r.Name = "Right";

            // OffsetV lies Wt to the right of the new Left. Example: min_x -0.3 and Wt 0.02 put it
            // at X -0.28.
            rPoint = new XYZ(l.BubbleEnd.X + Wt, l.BubbleEnd.Y, l.BubbleEnd.Z);
            lPoint = new XYZ(l.FreeEnd.X + Wt, l.FreeEnd.Y, l.FreeEnd.Z);
            ReferencePlane offsetV = _fDoc.FamilyCreate.NewReferencePlane(rPoint, lPoint, XYZ.BasisZ, lvl_view);
            offsetV.Name = "OffsetV";
        }

        /// <summary>
        /// Create Solid (Extrusion) for the family
        /// </summary>
        /// <param name="section"></param>
        /// <returns></returns>
        private Extrusion CreateSolid(dynamic section)
        {
            CurveArrArray curveArr = CreateProfileCShape(section);

            // The profile is sketched on the plane of the template element named Reference Plane.
            ReferencePlane refPlane = findElement(typeof(ReferencePlane), "Reference Plane") as ReferencePlane;
            SketchPlane skplane = SketchPlane.Create(_fDoc, refPlane.GetPlane());
            // The extrusion depth is a fixed literal chosen by UnitSystem and passed through the
            // two-argument ConvertValue; it is not read from the section.
            double height = ConvertValue(UnitSystem == "metric" ? 4000 : 157.4803d, 0d);
            bool isSolid = true;
            Extrusion pBox = _fDoc.FamilyCreate.NewExtrusion(isSolid, curveArr, skplane, height);

            ElementId viewId = pBox.OwnerViewId;
            View hostView = _fDoc.GetElement(viewId) as View;
            // The box is measured after the extrusion is created, so its minimum Y reflects where
            // the profile actually landed.
            BoundingBoxXYZ bb = pBox.get_BoundingBox(hostView);
            XYZ minPoint = bb.Min;
            double newYOffset = minPoint.Y;

            // The bounding-box offset is divided by ConversionFactor and rounded to 2 decimals
            // before ConvertValue is applied again, so the move uses that rounded value.
            newYOffset = Math.Round(newYOffset / ConversionFactor, 2);

            dynamic refPoint = section["aux"]["centroid_point"];
            // The move is along Y, shifting the solid so its lowest Y edge lands on the Front plane
            // at the lowest Y of the points.
            XYZ moveVector = new XYZ(0, pts.Min(p => p.Y) - ConvertValue(newYOffset, 0d), 0);
            // Example: if the lowest vertex Y is -0.5 and the reconverted box minimum is -0.6, the
            // solid is moved by (0, 0.1, 0).
            ElementTransformUtils.MoveElement(_fDoc, pBox.Id, moveVector);


            return pBox;
        }

        private CurveArrArray CreateProfileCShape(dynamic section)
        {
            CurveArray cArray = _rvtApp.Create.NewCurveArray();

            // Each vertex is joined to the one before it, and vertex 0 is joined to the last, so n
            // vertices give n segments forming a closed loop. Example: A, B, C give C-A, A-B, B-C.
            int n = pts.Count();
            for (int i = 0; i < n; i++)
            {
                int j = i == 0 ? n - 1 : i - 1;
                // A segment that Line.CreateBound rejects, such as one between two equal
                // consecutive vertices, is written to the console and left out, and the loop goes
                // on.
                try
                {
                    cArray.Append(Line.CreateBound(points[j], points[i]));
                }
                catch (Exception exception)
                {
                    Console.WriteLine(exception);
                }
            }

            // All segments go into a single loop, so the extrusion has one outline and no inner
            // openings.
            CurveArrArray curveArray = _rvtApp.Create.NewCurveArrArray();
            curveArray.Append(cArray);

            return curveArray;
        }

        /// <summary>
        /// In the Front view, ties the extrusion's top face (normal +Z) to Upper Ref Level and its
        /// bottom face (normal -Z) to Lower Ref. Level.
        /// </summary>
        private void AddAlignments(Extrusion pBox)
        {
            // add in all of the alignments
            View view = findElement(typeof(View), "Front") as View;
            Level level = findElement(typeof(Level), "Upper Ref Level") as Level;
            Reference r = level.GetPlaneReference();

            // Takes the first face whose normal matches; its Reference exists because findFace
            // computes references.
            PlanarFace face = findFace(pBox, new XYZ(0, 0, 1));
            Reference refe = face.Reference;
            _fDoc.FamilyCreate.NewAlignment(view, r, refe);

            level = findElement(typeof(Level), "Lower Ref. Level") as Level;
            r = level.GetPlaneReference();

            face = findFace(pBox, new XYZ(0, 0, -1));
            refe = face.Reference;
            _fDoc.FamilyCreate.NewAlignment(view, r, refe);

            View lvl_view = findElement(typeof(ViewPlan), "Lower Ref. Level") as View;
        }

        /// <summary>
        /// Adds six type (not instance) length parameters in the Geometry group, with the names
        /// used in the section data, and gives each its converted value.
        /// </summary>
        private void AddParameters(dynamic section)
        {
            FamilyParameter tft = _fDoc.FamilyManager.AddParameter("TFt", GroupTypeId.Geometry, SpecTypeId.Length, false);
            FamilyParameter tfw = _fDoc.FamilyManager.AddParameter("TFw", GroupTypeId.Geometry, SpecTypeId.Length, false);
            FamilyParameter wt = _fDoc.FamilyManager.AddParameter("Wt", GroupTypeId.Geometry, SpecTypeId.Length, false);
            FamilyParameter hParam = _fDoc.FamilyManager.AddParameter("h", GroupTypeId.Geometry, SpecTypeId.Length, false);
            FamilyParameter bft = _fDoc.FamilyManager.AddParameter("BFt", GroupTypeId.Geometry, SpecTypeId.Length, false);
            FamilyParameter bfw = _fDoc.FamilyManager.AddParameter("BFw", GroupTypeId.Geometry, SpecTypeId.Length, false);
            _fDoc.FamilyManager.Set(tft, TFt);
            _fDoc.FamilyManager.Set(tfw, TFw);
            _fDoc.FamilyManager.Set(wt, Wt);
            _fDoc.FamilyManager.Set(hParam, h);
            _fDoc.FamilyManager.Set(bft, BFt);
            _fDoc.FamilyManager.Set(bfw, BFw);
        }

        /// <summary>
        /// In the Lower Ref. Level plan, labels Left-to-Right with TFw, Back-to-OffsetH with TFt
        /// and Front-to-Back with h. Each dimension line runs between the FreeEnd points of its two
        /// planes.
        /// </summary>
        private void AddDimensions()
        {
            View view = findElement(typeof(ViewPlan), "Lower Ref. Level") as View;

            ReferencePlane l = findElement(typeof(ReferencePlane), "Left") as ReferencePlane;
            ReferencePlane r = findElement(typeof(ReferencePlane), "Right") as ReferencePlane;
            ReferencePlane f = findElement(typeof(ReferencePlane), "Front") as ReferencePlane;
            ReferencePlane b = findElement(typeof(ReferencePlane), "Back") as ReferencePlane;
            ReferencePlane o_v = findElement(typeof(ReferencePlane), "OffsetV") as ReferencePlane;
            ReferencePlane o_h = findElement(typeof(ReferencePlane), "OffsetH") as ReferencePlane;

            XYZ pt1 = l.FreeEnd;
            XYZ pt2 = r.FreeEnd;
            Line hline = Line.CreateBound(pt1, pt2);
            ReferenceArray rarr = new ReferenceArray();
            rarr.Append(l.GetReference());
            rarr.Append(r.GetReference());
            Dimension hdim = _fDoc.FamilyCreate.NewDimension(view, hline, rarr);
            FamilyParameter param = _fDoc.FamilyManager.get_Parameter("TFw");
            // Once a dimension is labelled, the parameter's value governs the distance between its
            // two referenced planes.
            hdim.FamilyLabel = param;


            pt1 = b.FreeEnd;
            pt2 = o_h.FreeEnd;
            hline = Line.CreateBound(pt1, pt2);
            rarr = new ReferenceArray();
            rarr.Append(b.GetReference());
            rarr.Append(o_h.GetReference());
            Dimension dtf = _fDoc.FamilyCreate.NewDimension(view, hline, rarr);
            param = _fDoc.FamilyManager.get_Parameter("TFt");
            dtf.FamilyLabel = param;


            pt1 = f.FreeEnd;
            pt2 = b.FreeEnd;

            Line vline = Line.CreateBound(pt1, pt2);
            rarr = new ReferenceArray();
            rarr.Append(f.GetReference());
            rarr.Append(b.GetReference());
            Dimension vdim = _fDoc.FamilyCreate.NewDimension(view, vline, rarr);
            param = _fDoc.FamilyManager.get_Parameter("h");
            vdim.FamilyLabel = param;

        }

        /// <summary>
        /// to create family table
        /// </summary>
        private void addTypes()
        {
            // Creates three named types. Example: "600x900" gets Width 600, Depth 900, Tw 150 and
            // Td 225, each passed through ConvertValue.
            addType("600x900", 600, 900, 150, 225);
            addType("1000x300", 1000, 300, 250, 75);
            addType("600x600", 600, 600, 150, 150);
        }
        /// <summary>
        /// Works on _rvtDoc's FamilyManager. NewType makes the new type current, so the Set calls
        /// that follow apply to it, and any parameter that is not found is skipped.
        /// </summary>
        private void addType(string name, double w, double d, double tw, double td)
        {
            FamilyManager famMan = _rvtDoc.FamilyManager;
            FamilyType famType = famMan.NewType(name);
            FamilyParameter famParam = famMan.get_Parameter("Width");
            double val;
            if (famParam != null)
            {
                val = ConvertValue(w, 0d);
                famMan.Set(famParam, val);
            }

            famParam = famMan.get_Parameter("Depth");
            val = ConvertValue(d, 0d);
            if (famParam != null)
            {
                famMan.Set(famParam, val);
            }

            famParam = famMan.get_Parameter("Tw");
            val = ConvertValue(tw, 0d);
            if (famParam != null)
            {
                famMan.Set(famParam, val);
            }

            famParam = famMan.get_Parameter("Td");
            val = ConvertValue(td, 0d);
            if (famParam != null)
            {
                famMan.Set(famParam, val);
            }
        }

        /// <summary>
        /// Does the same as the five-argument overload, but on the family document and for Width
        /// and Depth only.
        /// </summary>
        private void addType(string name, double w, double d)
        {
            FamilyManager famMan = _fDoc.FamilyManager;
            FamilyType famType = famMan.NewType(name);
            FamilyParameter famParam = famMan.get_Parameter("Width");
            double val;
            if (famParam != null)
            {
                val = ConvertValue(w, 0d);
                famMan.Set(famParam, val);
            }

            famParam = famMan.get_Parameter("Depth");
            val = ConvertValue(d, 0d);
            if (famParam != null)
            {
                famMan.Set(famParam, val);
            }
        }


        private PlanarFace findFace(Extrusion pBox, XYZ normal, ReferencePlane refPlane)
        {
            // References are computed so the returned face carries a Reference. Among faces with
            // the given normal, the method returns the first that contains the bounded line
            // between refPlane's two ends (Intersect gives Subset), or null if none does.
            Options options = new Options();
            options.ComputeReferences = true;

            GeometryElement geomElem = pBox.get_Geometry(options);
            foreach (GeometryObject geomObj in geomElem)
            {
                if (geomObj is Solid)
                {
                    Solid solid = geomObj as Solid;
                    FaceArray faceArray = solid.Faces;

                    foreach (Face face in faceArray)
                    {
                        PlanarFace planarFace = (PlanarFace)face;
                        if (planarFace != null && planarFace.FaceNormal.IsAlmostEqualTo(normal))
                        {
                            XYZ p1 = refPlane.BubbleEnd;
                            XYZ p2 = refPlane.FreeEnd;

                            Line line = Line.CreateBound(p1, p2);

                            if (face.Intersect(line) == SetComparisonResult.Subset)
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
        /// Find a given face using a normal
        /// </summary>
        /// <param name="pBox"></param>
        /// <param name="normal"></param>
        /// <returns></returns>
        private PlanarFace findFace(Extrusion pBox, XYZ normal)
        {
            // References are computed so AddAlignments can use face.Reference. The method returns
            // the first planar face, in the solid's face order, whose normal is almost equal to
            // the given vector, or null if none matches.
            Options options = new Options();
            options.ComputeReferences = true;

            GeometryElement geomElem = pBox.get_Geometry(options);
            foreach (GeometryObject geomObj in geomElem)
            {
                if (geomObj is Solid)
                {
                    Solid solid = geomObj as Solid;
                    FaceArray faceArray = solid.Faces;

                    foreach (Face face in faceArray)
                    {
                        PlanarFace planarFace = (PlanarFace)face;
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
