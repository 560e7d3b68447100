/*
 * Builds an I-shaped structural column family inside a Revit family document and saves it as an
 * .rfa file. Execute reads the flange and height dimensions from a dynamic section description.
 * Then, inside one transaction, it moves the template's named reference planes to the extents of
 * the section outline and extrudes the outline into a solid. It aligns the solid's top and bottom
 * faces to the reference levels, adds length parameters and labels dimensions with them, and
 * finally commits and saves. AddReferencePlanes fills the pts and points fields that CreateSolid
 * and CreateProfileIShape read, so it must run first; later steps find planes and views by name,
 * so the names it assigns link the steps together.
 */
using Autodesk.Revit.DB.Structure;
using CreateRevitFamilies.Models;
using System;
using System.Collections.Generic;
using System.Linq;
using Autodesk.Revit.DB;
using Autodesk.Revit.UI;
using Autodesk.Revit.ApplicationServices;
using System.IO;

namespace CreateRevitFamilies.RvtFamily.Type
{
    public class FamilyCreateColumnIShape : FamilyCreateColumnBaseShape, IFamilyCreateColumnShape
    {
        Autodesk.Revit.ApplicationServices.Application _rvtApp;
        Document _rvtDoc;
        Document _fDoc;

        /// <summary>
        /// Section sizes in internal units after ConvertValue; Execute sets BFt and BFw equal to
        /// TFt and TFw rather than reading bottom-flange values.
        /// </summary>
        double h, TFw, TFt, BFw, BFt;
        double Wt = 0;

        /// <summary>
        /// Both hold the same outline vertices in the same order: pts is the array used for the
        /// min/max extents, points the list used to build profile edges. They stay null until
        /// AddReferencePlanes runs.
        /// </summary>
        XYZ[] pts = null;
        List<XYZ> points = null;

        #region Constructor
        /// <summary>
        /// The conversion factor is fixed here from the unit system, before any value is read;
        /// CreateSolid also compares UnitSystem with "metric" to choose the column height.
        /// </summary>
        public FamilyCreateColumnIShape(string unit_system, string family_name)
        {
            UnitSystem = unit_system;
            FamilyName = family_name;
            CalculateConversionFactor(unit_system);
        }
        #endregion
        /// <summary>
        /// Returns Result.Succeeded only after the transaction commits and the file is saved; any
        /// exception is written to the console and rethrown, so the caller still receives it.
        /// </summary>
        public Result Execute(FamilyCreationModel familyCreationModel)
        {
            Console.WriteLine("FamilyCreateColumnIShape:Execute method");

            try
            {
                dynamic section;
                List<string> names = new List<string>();
                _rvtApp = familyCreationModel.RevitApp;
                _rvtDoc = familyCreationModel.RevitDoc;
                var fdoc = familyCreationModel.FamilyDoc;
                FamilyDoc = fdoc;
                section = familyCreationModel.Section;

                _fDoc = fdoc;

                // The family is saved next to the project, where MakeFamily loads it from.
                string directoryPath = Path.GetDirectoryName(_rvtDoc.PathName);

                // The file name comes from FamilyName, and SaveAs below overwrites an existing
                // file of that name.
                string fampath = Path.Combine(directoryPath, $"{FamilyName}.rfa");

                // Every element edit below happens in this one transaction; SaveAs runs only after
                // Commit.
                Transaction tx = new Transaction(fdoc, "Create Sectional Family");
                tx.Start();

                // Only the first polygon's dimensions are read, along the path aux, polygons[0],
                // dimensions, name, value; each value is converted to internal units.
                dynamic aux = section["aux"];
                dynamic polys = aux["polygons"];
                dynamic dims = polys[0]["dimensions"];
                TFt = ConvertValue(dims["TFt"]["value"].Value);
                TFw = ConvertValue(dims["TFw"]["value"].Value);
                BFt = TFt;
                BFw = TFw;
                h = ConvertValue(dims["h"]["value"].Value);
                Wt = ConvertValue(dims["Wt"]["value"].Value);

                // The order matters: planes first because CreateSolid reads pts and the Front
                // plane's position, alignments need the solid, and dimensions can only be labelled
                // once AddParameters has created the parameters.
                AddReferencePlanes(section);

                Extrusion pBox = CreateSolid(section);

                AddAlignments(pBox);

                AddParameters(section);

                AddDimensions();

                tx.Commit();

                Console.WriteLine("FamilyCreateColumnIShape:Done with Processing, now saving. " + fampath);
                // save file
                SaveAsOptions sao = new SaveAsOptions();
                sao.OverwriteExistingFile = true;
                fdoc.SaveAs(fampath, sao);
            }
            catch (Exception e)
            {
                Console.WriteLine("Problem in FamilyCreateColumnIShape ");
                Console.WriteLine(e.StackTrace + "::" + e.Message);
                throw;
            }
            return Result.Succeeded;
        }
        /// <summary>
        /// Collects the outline vertices, takes their extents and moves the template's centre and
        /// side planes onto them, then adds two planes offset by the flange thickness.
        /// </summary>
        private void AddReferencePlanes(dynamic section)
        {
            dynamic aux = section.aux;
            dynamic polys = aux["polygons"];
            dynamic dims = polys[0]["dimensions"];
            points = new List<XYZ>();
            // Each polygon's points_centroid_shifted entries are read as [x, y, tag]; only points
            // tagged "regular" or "filletStartEnd" are kept, with Z set to 0.
            foreach (dynamic poly in aux["polygons"])
            {
                foreach (dynamic pt in poly["points_centroid_shifted"])
                {
                    if (pt[2] == "regular" || pt[2] == "filletStartEnd")
                    {
                        points.Add(new XYZ(ConvertValue(pt[0].Value), ConvertValue(pt[1].Value), 0));
                    }
                }
            }
            pts = points.ToArray();

            // These extents drive every plane position below; if no point was kept, Min on the
            // empty sequence throws InvalidOperationException.
            double yMin = pts.Select(p => p.Y).Min();
            double yMax = pts.Select(p => p.Y).Max();
            double xMin = pts.Select(p => p.X).Min();
            double xMax = pts.Select(p => p.X).Max();

            // All new planes are created in this plan view with cut vector Z, so they stand
            // vertical in plan.
            View panel = findElement(typeof(ViewPlan), "Lower Ref. Level") as View;

            ReferencePlane centerH = findElement(typeof(ReferencePlane), "Center (Front/Back)") as ReferencePlane;
            // The plane is placed midway between yMin and yMax, where Front and Back go below.
            XYZ p0 = new XYZ(centerH.BubbleEnd.X, (yMax + yMin) / 2, centerH.BubbleEnd.Z);
            XYZ p1 = new XYZ(centerH.FreeEnd.X, (yMax + yMin) / 2, centerH.FreeEnd.Z);
            // The template plane is deleted and recreated, so its element id changes; the name is
            // set again because every later step finds planes only through findElement by name.
            _fDoc.Delete(centerH.Id);
            centerH = _fDoc.FamilyCreate.NewReferencePlane(p0, p1, XYZ.BasisZ, panel);
            centerH.Name = "Center (Front/Back)";

            ReferencePlane centerV = findElement(typeof(ReferencePlane), "Center (Left/Right)") as ReferencePlane;
            p0 = new XYZ((xMax + xMin) / 2, centerV.BubbleEnd.Y, centerV.BubbleEnd.Z);
            p1 = new XYZ((xMax + xMin) / 2, centerV.FreeEnd.Y, centerV.FreeEnd.Z);
            _fDoc.Delete(centerV.Id);
            centerV = _fDoc.FamilyCreate.NewReferencePlane(p0, p1, XYZ.BasisZ, panel);
            centerV.Name = "Center (Left/Right)";

            ReferencePlane refB = findElement(typeof(ReferencePlane), "Back") as ReferencePlane;
            XYZ y1 = new XYZ(refB.BubbleEnd.X, yMax, refB.BubbleEnd.Z);
            XYZ y2 = new XYZ(refB.FreeEnd.X, yMax, refB.FreeEnd.Z);
            _fDoc.Delete(refB.Id);
            refB = _fDoc.FamilyCreate.NewReferencePlane(y1, y2, XYZ.BasisZ, panel);
            refB.Name = "Back";

            ReferencePlane refF = findElement(typeof(ReferencePlane), "Front") as ReferencePlane;
            // Front is moved by rewriting its end points rather than being recreated, so it keeps
            // its id.
            refF.BubbleEnd = new XYZ(refF.BubbleEnd.X, yMin, refF.BubbleEnd.Z);
            refF.FreeEnd = new XYZ(refF.FreeEnd.X, yMin, refF.FreeEnd.Z);
            // OffsetH-Front sits TFt above Front; example: yMin = -150 and TFt = 20 give Y = -130.
            XYZ x1 = new XYZ(refF.BubbleEnd.X, refF.BubbleEnd.Y + TFt, refF.BubbleEnd.Z);
            XYZ x2 = new XYZ(refF.FreeEnd.X, refF.FreeEnd.Y + TFt, refF.FreeEnd.Z);
            ReferencePlane ofF = _fDoc.FamilyCreate.NewReferencePlane(x1, x2, XYZ.BasisZ, panel);
            ofF.Name = "OffsetH-Front";

            // OffsetH-Back sits TFt below Back, mirroring the front offset; with yMax = 150 and
            // TFt = 20 it lands at Y = 130.
            XYZ p2 = new XYZ(refB.BubbleEnd.X, refB.BubbleEnd.Y - TFt, refB.BubbleEnd.Z);
            XYZ p3 = new XYZ(refB.FreeEnd.X, refB.FreeEnd.Y - TFt, refB.FreeEnd.Z);
            ReferencePlane ofB = _fDoc.FamilyCreate.NewReferencePlane(p2, p3, XYZ.BasisZ, panel);
            ofB.Name = "OffsetH-Back";

            ReferencePlane refl = findElement(typeof(ReferencePlane), "Left") as ReferencePlane;
            // Left and Right are recreated at xMin and xMax, keeping each old plane's Y and Z
            // extents.
            XYZ y3 = new XYZ(xMin, refl.BubbleEnd.Y, refl.BubbleEnd.Z);
            XYZ y4 = new XYZ(xMin, refl.FreeEnd.Y, refl.FreeEnd.Z);
            _fDoc.Delete(refl.Id);
            refl = _fDoc.FamilyCreate.NewReferencePlane(y3, y4, XYZ.BasisZ, panel);
            refl.Name = "Left";

            x1 = new XYZ(refl.BubbleEnd.X, refl.BubbleEnd.Y + TFt, refF.BubbleEnd.Z);
            x2 = new XYZ(refl.FreeEnd.X, refl.FreeEnd.Y + TFt, refF.FreeEnd.Z);

            ReferencePlane refr = findElement(typeof(ReferencePlane), "Right") as ReferencePlane;
            y3 = new XYZ(xMax, refr.BubbleEnd.Y, refr.BubbleEnd.Z);
            y4 = new XYZ(xMax, refr.FreeEnd.Y, refr.FreeEnd.Z);
            _fDoc.Delete(refr.Id);
            refr = _fDoc.FamilyCreate.NewReferencePlane(y3, y4, XYZ.BasisZ, panel);
            refr.Name = "Right";
        }
        /// <summary>
        /// Extrudes the outline from the sketch plane of the plane named "Reference Plane", then
        /// moves the solid in Y so that its bounding box begins at the Front plane.
        /// </summary>
        private Extrusion CreateSolid(dynamic section)
        {
            CurveArrArray profile = CreateProfileIShape(section);
            ReferencePlane plane = findElement(typeof(ReferencePlane), "Reference Plane") as ReferencePlane;
            SketchPlane sp = SketchPlane.Create(_fDoc, plane.GetPlane());
            // 4000 in metric; otherwise 157.4803, which is 4000 divided by 25.4.
            double height = ConvertValue(UnitSystem == "metric" ? 4000 : 157.4803, 0);
            bool isSolid = true;
            Extrusion pBox = _fDoc.FamilyCreate.NewExtrusion(isSolid, profile, sp, height);

            ReferencePlane refB = findElement(typeof(ReferencePlane), "Back") as ReferencePlane;
            double yMin = pts.Select(p => p.Y).Min();
            double yMax = pts.Select(p => p.Y).Max();
            double xMin = pts.Select(p => p.X).Min();
            double xMax = pts.Select(p => p.X).Max();

            ElementId viewId = pBox.OwnerViewId;
            View view = _fDoc.GetElement(viewId) as View;

            // The bounding box is taken in the extrusion's owner view, so it reflects the created
            // element's actual position.
            BoundingBoxXYZ bbox = pBox.get_BoundingBox(view);
            XYZ minPt = bbox.Min;
            double ymi = minPt.Y;

            // The bounding-box minimum Y is first taken back out of internal units and rounded to
            // 2 decimals. The move below converts it again before shifting.
            ymi = Math.Round(ymi / ConversionFactor, 2);

            dynamic centroidP = section["aux"]["centroid_point"];
            // Only Y changes; example: yMin = -0.5 and a converted minimum of -0.49 give a move of
            // -0.01, putting the bottom edge on Front.
            XYZ moveP = new XYZ(0, yMin - ConvertValue(ymi, 0), 0);
            // This shifts the solid's bounding-box minimum Y onto the Front plane at yMin. It must
            // run after the extrusion exists, because the bounding box is read from the created
            // element.
            ElementTransformUtils.MoveElement(_fDoc, pBox.Id, moveP);

            return pBox;
        }
        /// <summary>
        /// Turns the vertex list into one closed loop of straight lines, wrapped in the
        /// CurveArrArray that NewExtrusion takes.
        /// </summary>
        private CurveArrArray CreateProfileIShape(dynamic section)
        {
            CurveArray profile = _rvtApp.Create.NewCurveArray();
            int n = pts.Count();
            for (int i = 0; i < n; i++)
            {
                // Each vertex is joined to the one before it, and vertex 0 to the last; for n = 4
                // the edges are (3,0), (0,1), (1,2), (2,3).
                int j = i == 0 ? n - 1 : i - 1;

                try
                {
                    // If Line.CreateBound throws, for example for two coincident points, the error
                    // is printed and that edge is skipped while the loop goes on.
                    Line pl = Line.CreateBound(points[j], points[i]);
                    profile.Append(pl);
                }
                catch (Exception e)
                {
                    Console.WriteLine(e);
                }
            }
            CurveArrArray result = _rvtApp.Create.NewCurveArrArray();
            result.Append(profile);
            return result;
        }
        /// <summary>
        /// Locks the top face (normal +Z) to "Upper Ref Level" and the bottom face (normal -Z) to
        /// "Lower Ref. Level" in the Front view, so the column height follows the levels. If
        /// findFace returns null, reading Reference throws.
        /// </summary>
        private void AddAlignments(Extrusion pBox)
        {
            View panel = findElement(typeof(View), "Front") as View;
            Level upper = findElement(typeof(Level), "Upper Ref Level") as Level;
            Reference referenceLevel1 = upper.GetPlaneReference();
            PlanarFace facePlan1 = findFace(pBox, new XYZ(0, 0, 1));
            Reference planeFaceRef = facePlan1.Reference;
            Dimension align1 = _fDoc.FamilyCreate.NewAlignment(panel, referenceLevel1, planeFaceRef);

            Level lower = findElement(typeof(Level), "Lower Ref. Level") as Level;
            Reference referenceLevel2 = lower.GetPlaneReference();
            PlanarFace facePlane2 = findFace(pBox, new XYZ(0, 0, -1));
            Reference planeFaceRef2 = facePlane2.Reference;
            Dimension align2 = _fDoc.FamilyCreate.NewAlignment(panel, referenceLevel2, planeFaceRef2);
            //Side
            View panelV = findElement(typeof(ViewPlan), "Lower Ref. Level") as View;
            ReferencePlane refr = findElement(typeof(ReferencePlane), "Right") as ReferencePlane;
            ReferencePlane refl = findElement(typeof(ReferencePlane), "Left") as ReferencePlane;
            ReferencePlane refF = findElement(typeof(ReferencePlane), "Front") as ReferencePlane;
            ReferencePlane refB = findElement(typeof(ReferencePlane), "Back") as ReferencePlane;
            ReferencePlane ofB = findElement(typeof(ReferencePlane), "OffsetH-Back") as ReferencePlane;
            ReferencePlane ofF = findElement(typeof(ReferencePlane), "OffsetH-Front") as ReferencePlane;

            // Faces are found by outward normal; for some of them the matching reference plane is
            // also given, so that only a face that plane's line crosses is taken.
            PlanarFace sideFaceV = findFace(pBox, new XYZ(1, 0, 0), refr);
            PlanarFace sideFaceL = findFace(pBox, new XYZ(-1, 0, 0));
            PlanarFace sideFaceF = findFace(pBox, new XYZ(0, -1, 0));
            PlanarFace sideFaceB = findFace(pBox, new XYZ(0, 1, 0), refB);
            PlanarFace sideoFaceB = findFace(pBox, new XYZ(1, 0, 0), ofB);
            PlanarFace sideoFaceF = findFace(pBox, new XYZ(0, 1, 0), ofF);
        }
        /// <summary>
        /// Adds TFt, Wt, TFw and h as length type parameters (the false argument means not per
        /// instance), each set to the value read in Execute. A parameter that already exists keeps
        /// its current value.
        /// </summary>
        private void AddParameters(dynamic section)
        {
            if (_fDoc.FamilyManager.get_Parameter("TFt") == null)
            {
                FamilyParameter paramTFt = _fDoc.FamilyManager.AddParameter("TFt", GroupTypeId.Geometry, SpecTypeId.Length, false);
                _fDoc.FamilyManager.Set(paramTFt, TFt);
            }
            if (_fDoc.FamilyManager.get_Parameter("Wt") == null)
            {
                FamilyParameter paramWt = _fDoc.FamilyManager.AddParameter("Wt", GroupTypeId.Geometry, SpecTypeId.Length, false);
                _fDoc.FamilyManager.Set(paramWt, Wt);
            }
            if (_fDoc.FamilyManager.get_Parameter("TFw") == null)
            {
                FamilyParameter paramTFw = _fDoc.FamilyManager.AddParameter("TFw", GroupTypeId.Geometry, SpecTypeId.Length, false);
                _fDoc.FamilyManager.Set(paramTFw, TFw);
            }
            if (_fDoc.FamilyManager.get_Parameter("h") == null)
            {
                FamilyParameter paramh = _fDoc.FamilyManager.AddParameter("h", GroupTypeId.Geometry, SpecTypeId.Length, false);
                _fDoc.FamilyManager.Set(paramh, h);
            }
        }
        /// <summary>
        /// Draws three dimensions in the lower level plan between pairs of planes, each running
        /// between the planes' FreeEnd points, and labels them with parameters. The labels require
        /// AddParameters to have run, since get_Parameter returns null for a missing name.
        /// </summary>
        private void AddDimensions()
        {
            View panel = findElement(typeof(ViewPlan), "Lower Ref. Level") as View;
            ReferencePlane refl = findElement(typeof(ReferencePlane), "Left") as ReferencePlane;
            ReferencePlane refr = findElement(typeof(ReferencePlane), "Right") as ReferencePlane;
            ReferencePlane refF = findElement(typeof(ReferencePlane), "Front") as ReferencePlane;
            ReferencePlane refB = findElement(typeof(ReferencePlane), "Back") as ReferencePlane;
            ReferencePlane ofB = findElement(typeof(ReferencePlane), "OffsetH-Back") as ReferencePlane;
            ReferencePlane ofF = findElement(typeof(ReferencePlane), "OffsetH-Front") as ReferencePlane;

            // Vertical dimension
            XYZ p0 = refF.FreeEnd;
            XYZ p1 = ofF.FreeEnd;
            Line line = Line.CreateBound(p0, p1);
            ReferenceArray refArr = new ReferenceArray();
            // Front to OffsetH-Front spans one flange thickness, so this dimension is labelled
            // TFt.
            refArr.Append(refF.GetReference());
            refArr.Append(ofF.GetReference());
            Dimension dim = _fDoc.FamilyCreate.NewDimension(panel, line, refArr);

            FamilyParameter p = _fDoc.FamilyManager.get_Parameter("TFt");
            dim.FamilyLabel = p;

            // Horizontal dimension
            p0 = refl.FreeEnd;
            p1 = refr.FreeEnd;
            line = Line.CreateBound(p0, p1);
            refArr = new ReferenceArray();
            // Left to Right spans the full outline width, labelled TFw.
            refArr.Append(refl.GetReference());
            refArr.Append(refr.GetReference());
            Dimension dim2 = _fDoc.FamilyCreate.NewDimension(panel, line, refArr);

            FamilyParameter param = _fDoc.FamilyManager.get_Parameter("TFw");
            dim2.FamilyLabel = param;

            //Depth
            p0 = refF.FreeEnd;
            p1 = refB.FreeEnd;
            line = Line.CreateBound(p0, p1);
            refArr = new ReferenceArray();
            // Front to Back spans the full outline depth, labelled h.
            refArr.Append(refF.GetReference());
            refArr.Append(refB.GetReference());
            Dimension dim3 = _fDoc.FamilyCreate.NewDimension(panel, line, refArr);

            FamilyParameter v = _fDoc.FamilyManager.get_Parameter("h");
            dim3.FamilyLabel = v;
        }
        /// <summary>
        /// Creates three named types with fixed sizes; the numbers are passed through ConvertValue
        /// before they are set.
        /// </summary>
        private void addTypes()
        {
            addType("600x900", 600, 900, 150, 225);
            addType("1000x300", 1000, 300, 250, 75);
            addType("600x600", 600, 600, 150, 150);
        }
        /// <summary>
        /// Creates the named type, which becomes the current type, then sets Width, Depth, Tw and
        /// Td on it; any of these that the family lacks is skipped silently.
        /// </summary>
        private void addType(string name, double w, double d, double tw, double td)
        {
            FamilyManager fm = _rvtDoc.FamilyManager;
            FamilyType fs = fm.NewType(name);
            FamilyParameter p1 = fm.get_Parameter("Width");
            var val1 = ConvertValue(w, 0);
            if (p1 != null)
            {
                fm.Set(p1, val1);
            }
            FamilyParameter p2 = fm.get_Parameter("Depth");
            var val2 = ConvertValue(d, 0);
            if (p2 != null)
            {
                fm.Set(p2, val2);
            }
            FamilyParameter p3 = fm.get_Parameter("Tw");
            var val3 = ConvertValue(tw, 0);
            if (p3 != null)
            {
                fm.Set(p3, val3);
            }
            FamilyParameter p4 = fm.get_Parameter("Td");
            var val4 = ConvertValue(td, 0);
            if (p4 != null)
            {
                fm.Set(p4, val4);
            }
        }
        /// <summary>
        /// Same as the four-size overload, but sets only Width and Depth, through the family
        /// document's FamilyManager.
        /// </summary>
        private void addType(string name, double w, double d)
        {
            FamilyManager fm = _fDoc.FamilyManager;
            FamilyType fs = fm.NewType(name);
            FamilyParameter p1 = fm.get_Parameter("Width");
            var val1 = ConvertValue(w, 0);
            if (p1 != null)
            {
                fm.Set(p1, val1);
            }
            FamilyParameter p2 = fm.get_Parameter("Depth");
            var val2 = ConvertValue(d, 0);
            if (p2 != null)
            {
                fm.Set(p2, val2);
            }
        }
        /// <summary>
        /// Returns the first planar face of the extrusion's solids whose normal matches and which
        /// the line between refPlane's two ends overlaps; returns null if there is none.
        /// </summary>
        private PlanarFace findFace(Extrusion pBox, XYZ normal, ReferencePlane refPlane)
        {
            Options opt = new Options();
            // References must be computed so that the face's Reference can be used by
            // NewAlignment.
            opt.ComputeReferences = true;
            GeometryElement ge = pBox.get_Geometry(opt);
            foreach (GeometryObject gObj in ge)
            {
                if (gObj is Solid)
                {
                    Solid solid = gObj as Solid;
                    FaceArray fArray = solid.Faces;
                    foreach (Face f in fArray)
                    {
                        PlanarFace planar = (PlanarFace)f;
                        if (planar != null && planar.FaceNormal.IsAlmostEqualTo(normal))
                        {
                            XYZ st = refPlane.BubbleEnd;
                            XYZ end = refPlane.FreeEnd;
                            Line l = Line.CreateBound(st, end);
                            // The line lies in the plane, so Overlap means the plane passes
                            // through this face; faces with the right normal that the plane misses
                            // are passed over.
                            var res = f.Intersect(l);
                            if (res == SetComparisonResult.Overlap)
                            {
                                return planar;
                            }
                        }
                    }
                }
            }
            return null;
        }
        /// <summary>
        /// Returns the first face, in the solid's face order, whose normal matches, without
        /// checking its position; null if none does.
        /// </summary>
        private PlanarFace findFace(Extrusion pBox, XYZ normal)
        {
            Options opt = new Options();
            opt.ComputeReferences = true;
            GeometryElement ge = pBox.get_Geometry(opt);
            foreach (GeometryObject gObj in ge)
            {
                if (gObj is Solid)
                {
                    Solid solid = gObj as Solid;
                    FaceArray fArray = solid.Faces;
                    foreach (Face f in fArray)
                    {
                        PlanarFace planar = (PlanarFace)f;
                        if (planar != null && planar.FaceNormal.IsAlmostEqualTo(normal))
                        {
                            return planar;
                        }
                    }
                }
            }
            return null;
        }
    }
}
