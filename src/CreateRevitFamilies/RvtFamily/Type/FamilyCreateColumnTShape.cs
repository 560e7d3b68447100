using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Runtime.CompilerServices;

namespace CreateRevitFamilies.RvtFamily.Type
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using Autodesk.Revit.DB;
    using Autodesk.Revit.UI;
    using Autodesk.Revit.ApplicationServices;
    using CreateRevitFamilies.Models; // for FamilyCreationModel


    /// <summary>
    /// Builds a T-section column family. The order of steps matters: the reference planes fill the
    /// points and pts fields that the profile reads, the planes must exist before they are
    /// dimensioned, and the parameters must exist before the dimensions are labelled.
    /// </summary>
    public class FamilyCreateColumnTShape : FamilyCreateColumnBaseShape, IFamilyCreateColumnShape
    {
        private Autodesk.Revit.ApplicationServices.Application _rvtApp;
        private Autodesk.Revit.DB.Document _rvtDoc;
        private Autodesk.Revit.DB.Document _fDoc;
        private double h;
        private double TFw;
        private double TFt;
        private double Wt = 0d;
        private XYZ[] pts = null;
        private List<XYZ> points = null;

        /// <summary>
        /// Creates a new FamilyCreateColumnTShape.
        /// </summary>
        public FamilyCreateColumnTShape(string unit_system, string family_name)
        {
            this.UnitSystem = unit_system;
            this.FamilyName = family_name;
            this.CalculateConversionFactor(unit_system);
        }


        /// <summary>
        /// Execute the family creation logic using the FamilyCreationModel.
        /// </summary>
        public Result Execute(FamilyCreationModel familyCreationModel)
        {
            Autodesk.Revit.ApplicationServices.Application rvtApp = familyCreationModel.RevitApp;
            Autodesk.Revit.DB.Document FamDoc = familyCreationModel.FamilyDoc;
            Autodesk.Revit.DB.Document rvtDoc = familyCreationModel.RevitDoc;
            // Store the document references and use them in subsequent code.
            this._rvtApp = rvtApp;
            this._rvtDoc = rvtDoc;
            this._fDoc = FamDoc;
            // Also assign the attribute FamilyDoc so that other methods (which refer to FamilyDoc) work as before.
            this.FamilyDoc = FamDoc;

            // Retrieve section data from the model (type is dynamic)
            dynamic section = familyCreationModel.Section;

            List<string> userParamNames = new List<string>();

            // Build the output file path from the family name.
            string familyName = this.FamilyName;
            // The family file goes into the project's folder. If the project has never been saved,
            // PathName is empty and GetDirectoryName throws, so the creation fails.
            string outpath = Path.GetDirectoryName(_rvtDoc.PathName) + "\\" + familyName + ".rfa";

            // Begin a new transaction to create the family elements using the family document
            Transaction tr = new Transaction(FamDoc, "Create Sectional Family");
            // Everything up to Commit happens inside this single transaction on the family
            // document. SaveAs is called only after the commit, so the saved file holds the
            // planes, the solid, the parameters and the dimensions.
            tr.Start();

            // --- READ SECTION DIMENSIONS (mm) AND CONVERT TO FEET ---
            dynamic dims = section.aux["polygons"][0]["dimensions"];
            // Section dimensions are read as millimetres and kept in feet, because the Revit API
            // works internally in feet. These four fields must be set before AddReferencePlanes
            // runs, since the offset planes are placed from them.
            this.TFw = mmToFeet(dims["TFw"]["value"].Value);
            this.TFt = mmToFeet(dims["TFt"]["value"].Value);
            this.h = mmToFeet(dims["h"]["value"].Value);
            this.Wt = mmToFeet(dims["Wt"]["value"].Value);

            // --- CREATE REFERENCE PLANES ---
            // The AddReferencePlanes method uses the section’s polygon data and the family document.
            AddReferencePlanes(section);

            // --- CREATE EXTRUSION (SOLID) ---
            // The CreateSolid method uses your family doc’s reference planes and section data.
            Extrusion pBox = CreateSolid(section);

            // --- ADD ALIGNMENTS ---
            AddAlignments(pBox);

            // --- ADD PARAMETERS ---
            AddParameters(section);

            // --- ADD DIMENSIONS ---
            AddDimensions();

            // Commit the transaction
            tr.Commit();

            // Finally, save the new family file to disk.
            FamDoc.SaveAs(outpath);

            return Result.Succeeded;
        }


        private void AddReferencePlanes(dynamic section)
        {
            // Retrieve polygon data
            dynamic polygons = section.aux["polygons"];
            dynamic dims = polygons[0]["dimensions"];

            // get the level to draw the planes
            View view = findElement(typeof(ViewPlan), "Lower Ref. Level") as View;

            // Create a collection of XYZ points
            points = new List<XYZ>();
            // Only points tagged "regular" or "filletStartEnd" become profile vertices, so every
            // other kind of point is dropped. Points from every polygon are collected into one
            // list, in the order they are read.
            foreach (var polygon in polygons)
            {
                foreach (var p in polygon["points_centroid_shifted"])
                {
                    if (p[2] == "regular" || p[2] == "filletStartEnd")
                    {
                        points.Add(new XYZ(mmToFeet(p[0].Value), mmToFeet(p[1].Value), 0));
                    }
                }
            }

            // --- CALCULATE BOUNDING BOX FROM THE POINTS ---
            pts = points.ToArray();
            // The bounding box is taken from the filtered points. If no point passes the filter,
            // Min and Max throw on the empty sequence.
            double ymin = pts.Select(p => p.Y).Min();
            double ymax = pts.Select(p => p.Y).Max();
            double xmin = pts.Select(p => p.X).Min();
            double xmax = pts.Select(p => p.X).Max();

            // --- FIND THE ORIGINAL 'CENTER (FRONT/BACK)' REFERENCE PLANE ---
            ReferencePlane plane1 = findElement(typeof(ReferencePlane), "Center (Front/Back)") as ReferencePlane;

            // Calculate new coordinates for plane1
            XYZ startP1 = new XYZ(plane1.BubbleEnd.X, (ymax + ymin) / 2, plane1.BubbleEnd.Z);
            // The centre plane sits at the midpoint of ymin and ymax.
            XYZ endP1 = new XYZ(plane1.FreeEnd.X, (ymax + ymin) / 2, plane1.FreeEnd.Z);

            // Delete the old plane
            _fDoc.Delete(plane1.Id);

            // Recreate the reference planes so that they match the bounding box:
            // 1) Center (Front/Back)
            plane1 = _fDoc.FamilyCreate.NewReferencePlane(startP1, endP1, XYZ.BasisZ, view);
            plane1.Name = "Center (Front/Back)";

            // --- FIND 'CENTER (LEFT/RIGHT)' ---
            ReferencePlane plane2 = findElement(typeof(ReferencePlane), "Center (Left/Right)") as ReferencePlane;

            XYZ startP2 = new XYZ((xmax + xmin) / 2, plane2.BubbleEnd.Y, plane2.BubbleEnd.Z);
            XYZ endP2 = new XYZ((xmax + xmin) / 2, plane2.FreeEnd.Y, plane2.FreeEnd.Z);

            _fDoc.Delete(plane2.Id);
            plane2 = _fDoc.FamilyCreate.NewReferencePlane(startP2, endP2, XYZ.BasisZ, view);
            plane2.Name = "Center (Left/Right)";

            // --- FIND 'Back' (at ymax) ---
            ReferencePlane plane3 = findElement(typeof(ReferencePlane), "Back") as ReferencePlane;

            XYZ startP3 = new XYZ(plane3.BubbleEnd.X, ymax, plane3.BubbleEnd.Z);
            XYZ endP3 = new XYZ(plane3.FreeEnd.X, ymax, plane3.FreeEnd.Z);

            _fDoc.Delete(plane3.Id);
            plane3 = _fDoc.FamilyCreate.NewReferencePlane(startP3, endP3, XYZ.BasisZ, view);
            plane3.Name = "Back";

            // --- FIND 'Front' (front side at ymin) ---
            ReferencePlane plane4 = findElement(typeof(ReferencePlane), "Front") as ReferencePlane;

            // Front is moved in place by editing its ends rather than being deleted and recreated
            // like the other planes, so it keeps its identity.
            plane4.BubbleEnd = new XYZ(plane4.BubbleEnd.X, ymin, plane4.BubbleEnd.Z);
            plane4.FreeEnd = new XYZ(plane4.FreeEnd.X, ymin, plane4.FreeEnd.Z);

            // --- OFFSET H (flange thickness offset from ymax) ---
            XYZ offsetHStart = new XYZ(plane3.BubbleEnd.X, plane3.BubbleEnd.Y - TFt, plane3.BubbleEnd.Z);
            XYZ offsetHEnd = new XYZ(plane3.FreeEnd.X, plane3.FreeEnd.Y - TFt, plane3.FreeEnd.Z);

            ReferencePlane offsetHPlane = _fDoc.FamilyCreate.NewReferencePlane(offsetHStart, offsetHEnd, XYZ.BasisZ, view);
            offsetHPlane.Name = "OffsetH";

            // --- FIND LEFT (at xmin) ---
            ReferencePlane plane7 = findElement(typeof(ReferencePlane), "Left") as ReferencePlane;

            XYZ startLeft = new XYZ(xmin, plane7.BubbleEnd.Y, plane7.BubbleEnd.Z);
            XYZ endLeft = new XYZ(xmin, plane7.FreeEnd.Y, plane7.FreeEnd.Z);

            _fDoc.Delete(plane7.Id);
            plane7 = _fDoc.FamilyCreate.NewReferencePlane(startLeft, endLeft, XYZ.BasisZ, view);
            plane7.Name = "Left";

            // --- FIND RIGHT (at xmax) ---
            ReferencePlane plane8 = findElement(typeof(ReferencePlane), "Right") as ReferencePlane;

            XYZ startRight = new XYZ(xmax, plane8.BubbleEnd.Y, plane8.BubbleEnd.Z);
            XYZ endRight = new XYZ(xmax, plane8.FreeEnd.Y, plane8.FreeEnd.Z);

            _fDoc.Delete(plane8.Id);
            plane8 = _fDoc.FamilyCreate.NewReferencePlane(startRight, endRight, XYZ.BasisZ, view);
            plane8.Name = "Right";

            // --- OFFSET V1 (left web boundary at xmin + TFw/2 - Wt/2 ) ---
            XYZ offsetV1Xyz1 = new XYZ(xmin + (TFw / 2) - (Wt / 2), plane7.BubbleEnd.Y, plane7.BubbleEnd.Z);
            XYZ offsetV1Xyz2 = new XYZ(xmin + (TFw / 2) - (Wt / 2), plane7.FreeEnd.Y, plane7.FreeEnd.Z);

            // Both web planes copy the Y and Z ends of the recreated Left plane, so they have the
            // same extent as Left.
            ReferencePlane offsetV1 = _fDoc.FamilyCreate.NewReferencePlane(offsetV1Xyz1, offsetV1Xyz2, XYZ.BasisZ, view);
            offsetV1.Name = "OffsetV1";

            // --- OFFSET V2 (right web boundary at xmin + TFw/2 + Wt/2 ) ---
            XYZ offsetV2Xyz1 = new XYZ(xmin + (TFw / 2) + (Wt / 2), plane7.BubbleEnd.Y, plane7.BubbleEnd.Z);
            XYZ offsetV2Xyz2 = new XYZ(xmin + (TFw / 2) + (Wt / 2), plane7.FreeEnd.Y, plane7.FreeEnd.Z);

            ReferencePlane offsetV2 = _fDoc.FamilyCreate.NewReferencePlane(offsetV2Xyz1, offsetV2Xyz2, XYZ.BasisZ, view);
            offsetV2.Name = "OffsetV2";
        }



        /// <summary>
        /// Creates the Extrusion based on section data.
        /// </summary>
        private Extrusion CreateSolid(dynamic section)
        {
            // Create the profile
            CurveArrArray CurveArr = CreateProfileTShape(section);

            // Get any reference plane (which should already be in the family doc) and use it to define the sketch plane.
            ReferencePlane refP = findElement(typeof(ReferencePlane), "Reference Plane") as ReferencePlane;
            SketchPlane sketchPlane = SketchPlane.Create(_fDoc, refP.GetPlane());

            // 4000 in metric and 157.4803 otherwise give the same column height, since 157.4803
            // inches is about 4000 mm. The value then goes through ConvertValue to reach internal
            // units.
            double height = ConvertValue(UnitSystem == "metric" ? 4000 : 157.4803, 0);
            // The first argument of NewExtrusion chooses solid over void, and true makes a solid.
            bool isSolid = true;
            Extrusion pBox = _fDoc.FamilyCreate.NewExtrusion(isSolid, CurveArr, sketchPlane, height);

            ElementId id = pBox.OwnerViewId;
            View view = (View)_fDoc.GetElement(id);
            BoundingBoxXYZ bb = pBox.get_BoundingBox(view);
            XYZ pmin = bb.Min;
            // The bounding box Y of the owner view is taken as the bottom of the solid, and the
            // solid is then moved from there onto the Front plane. It is first divided by
            // ConversionFactor and rounded to 2 places, then converted back by ConvertValue. The
            // rounding can leave a small residual offset.
            double minZ = pmin.Y;

            minZ = Math.Round(minZ / ConversionFactor, 2);
            dynamic aux = section["aux"];
            dynamic id1 = aux["centroid_point"];

            // Move the solid to align with the base plane
            XYZ moveVec = new XYZ(0, pts.Min(p => p.Y) - ConvertValue(minZ, 0), 0);
            ElementTransformUtils.MoveElement(_fDoc, pBox.Id, moveVec);

            return pBox;
        }

        private CurveArrArray CreateProfileTShape(dynamic section)
        {
            // Create a Curve Array
            CurveArray CurveArr = _rvtApp.Create.NewCurveArray();

            int size = pts.Count();
            for (int i = 0; i < size; i++)
            {
                // Create Line i
                int j = (i == 0) ? size - 1 : i - 1;
                // A failed segment, for example from two coincident points that are too close for
                // CreateBound, is only logged and then skipped. When that happens the loop can be
                // left open and NewExtrusion may reject it.
                try
                {
                    // Indexes points while the loop bound comes from pts. Both hold the same
                    // vertices because pts is made from points with ToArray.
                    CurveArr.Append(Line.CreateBound(points[j], points[i]));
                }
                catch (Exception ex)
                {
                    Console.WriteLine(ex);
                }
            }

            CurveArrArray CurveArrArr = _rvtApp.Create.NewCurveArrArray();
            CurveArrArr.Append(CurveArr);
            return CurveArrArr;
        }

        private void AddAlignments(Extrusion pBox)
        {
            View view = findElement(typeof(View), "Front") as View;
            Level upper = findElement(typeof(Level), "Upper Ref Level") as Level;
            Reference upperRef = upper.GetPlaneReference();

            // The top face is found by normal alone, so the first face with a +Z normal is the one
            // aligned. That face is locked to the upper level and the bottom face to the lower
            // level. This lets the height follow the levels.
            PlanarFace topFace = findFace(pBox, new XYZ(0, 0, 1));
            Reference topFaceRef = topFace.Reference;

            _fDoc.FamilyCreate.NewAlignment(view, upperRef, topFaceRef);

            Level lower = findElement(typeof(Level), "Lower Ref. Level") as Level;
            Reference lowerRef = lower.GetPlaneReference();

            PlanarFace bottomFace = findFace(pBox, new XYZ(0, 0, -1));
            Reference bottomFaceRef = bottomFace.Reference;

            _fDoc.FamilyCreate.NewAlignment(view, lowerRef, bottomFaceRef);

            View dimView = findElement(typeof(ViewPlan), "Lower Ref. Level") as View;
        }
        private void AddParameters(dynamic section)
        {
            // These parameters are type parameters, because the last argument false means not
            // instance. The initial values are the converted section sizes in feet.
            FamilyParameter tftParam = _fDoc.FamilyManager.AddParameter("TFt", GroupTypeId.Geometry, SpecTypeId.Length, false);
            FamilyParameter tfwParam = _fDoc.FamilyManager.AddParameter("TFw", GroupTypeId.Geometry, SpecTypeId.Length, false);
            FamilyParameter wtParam = _fDoc.FamilyManager.AddParameter("Wt", GroupTypeId.Geometry, SpecTypeId.Length, false);
            FamilyParameter hParam = _fDoc.FamilyManager.AddParameter("h", GroupTypeId.Geometry, SpecTypeId.Length, false);

            _fDoc.FamilyManager.Set(tftParam, TFt);
            _fDoc.FamilyManager.Set(tfwParam, TFw);
            _fDoc.FamilyManager.Set(wtParam, this.Wt);
            _fDoc.FamilyManager.Set(hParam, this.h);
        }

        private void AddDimensions()
        {

            // do some dimensioning  
            View dimView = findElement(typeof(ViewPlan), "Lower Ref. Level") as View;
            ReferencePlane left = findElement(typeof(ReferencePlane), "Left") as ReferencePlane;
            ReferencePlane right = findElement(typeof(ReferencePlane), "Right") as ReferencePlane;

            ReferencePlane front = findElement(typeof(ReferencePlane), "Front") as ReferencePlane;
            ReferencePlane back = findElement(typeof(ReferencePlane), "Back") as ReferencePlane;

            ReferencePlane offsetV1 = findElement(typeof(ReferencePlane), "OffsetV1") as ReferencePlane;
            ReferencePlane offsetV2 = findElement(typeof(ReferencePlane), "OffsetV2") as ReferencePlane;
            ReferencePlane offsetH = findElement(typeof(ReferencePlane), "OffsetH") as ReferencePlane;

            // Horizontal dimension 
            XYZ p1 = left.FreeEnd;
            XYZ p2 = right.FreeEnd;

            Line line = Line.CreateBound(p1, p2);
            ReferenceArray references = new ReferenceArray();
            // The width dimension runs from the Left plane to the Right plane, so TFw is assumed
            // to be the full xmax - xmin extent of the points.
            references.Append(left.GetReference());
            references.Append(right.GetReference());
            Dimension dim1 = _fDoc.FamilyCreate.NewDimension(dimView, line, references);

            // Attach to parameter 
            FamilyParameter widthParam = _fDoc.FamilyManager.get_Parameter("TFw");
            // Labelling makes the parameter drive the plane spacing. If the parameter value does
            // not match the measured distance, Revit may adjust the geometry or report an error.
            dim1.FamilyLabel = widthParam;

            // Flange thickness dimension 
            p1 = back.FreeEnd;
            p2 = offsetH.FreeEnd;

            line = Line.CreateBound(p1, p2);
            references = new ReferenceArray();
            references.Append(back.GetReference());
            references.Append(offsetH.GetReference());
            dim1 = _fDoc.FamilyCreate.NewDimension(dimView, line, references);

            // Attach to parameter 
            FamilyParameter tftParam = _fDoc.FamilyManager.get_Parameter("TFt");
            dim1.FamilyLabel = tftParam;

            // vertical dimension 
            p1 = front.FreeEnd;
            p2 = back.FreeEnd;

            line = Line.CreateBound(p1, p2);
            references = new ReferenceArray();
            references.Append(front.GetReference());
            references.Append(back.GetReference());
            Dimension dim2 = _fDoc.FamilyCreate.NewDimension(dimView, line, references);

            // Attach to parameter 
            FamilyParameter hParam = _fDoc.FamilyManager.get_Parameter("h");
            dim2.FamilyLabel = hParam;


        }
        private void addTypes()
        {

            // Widths, depths and thicknesses here are in millimetres and are converted by
            // mmToFeet.
            this.addType("600x900", 600, 900, 150, 225);
            this.addType("1000x300", 1000, 300, 250, 75);
            this.addType("600x600", 600, 600, 150, 150);
        }
        private void addType(string name, double w, double d, double tw, double td)
        {
            // This overload works on _rvtDoc, unlike the two-argument overload, which uses _fDoc.
            // Each named parameter is set only if it exists, so a missing parameter is skipped
            // without error.
            FamilyManager fm = _rvtDoc.FamilyManager;
            FamilyType t = fm.NewType(name);
            FamilyParameter widthParameter = fm.get_Parameter("Width");
            double ww = mmToFeet(w);
            if (widthParameter != null)
            {
                fm.Set(widthParameter, ww);
            }
            FamilyParameter depthParameter = fm.get_Parameter("Depth");
            double dd = mmToFeet(d);
            if (depthParameter != null)
            {
                fm.Set(depthParameter, dd);
            }
            FamilyParameter twParameter = fm.get_Parameter("Tw");
            double ttw = mmToFeet(tw);
            if (twParameter != null)
            {
                fm.Set(twParameter, ttw);
            }
            FamilyParameter tdParameter = fm.get_Parameter("Td");
            double ttd = mmToFeet(td);
            if (tdParameter != null)
            {
                fm.Set(tdParameter, ttd);
            }
        }
        private void addType(string name, double w, double d)
        {
            FamilyManager fm = _fDoc.FamilyManager;
            FamilyType t = fm.NewType(name);
            FamilyParameter widthParameter = fm.get_Parameter("Width");
            double ww = mmToFeet(w);
            if (widthParameter != null)
            {
                fm.Set(widthParameter, ww);
            }
            FamilyParameter depthParameter = fm.get_Parameter("Depth");
            double dd = mmToFeet(d);
            if (depthParameter != null)
            {
                fm.Set(depthParameter, dd);
            }
        }

        /// <summary>
        /// Finds the PlanarFace in the Revit element (pBox) whose normal is close to the specified normal direction,
        /// and which also intersects the provided ReferencePlane.
        /// </summary>
        /// <param name="pBox">The extruded solid (Revit element).</param>
        /// <param name="normal">Desired face normal direction, e.g. (0,1,0) or (-1,0,0), etc.</param>
        /// <param name="refPlane">A ReferencePlane (e.g. "Back" or "Front") that must intersect the face.</param>
        /// <returns>The matching PlanarFace, or null if none is found.</returns>
        private PlanarFace findFace(Extrusion pBox, XYZ normal, ReferencePlane refPlane)
        {
            // Create geometry options that compute references
            Options options = new Options();
            options.ComputeReferences = true;

            GeometryElement geometryElement = pBox.get_Geometry(options);
            foreach (GeometryObject geomObj in geometryElement)
            {
                if (geomObj is Solid)
                {
                    Solid solid = geomObj as Solid;
                    FaceArray faces = solid.Faces;

                    foreach (Face face in faces)
                    {
                        // Attempt to cast to PlanarFace
                        PlanarFace planarFace = face as PlanarFace;
                        if (planarFace != null)
                        {
                            // Check if the face normal is close to the desired normal
                            if (planarFace.FaceNormal.IsAlmostEqualTo(normal))
                            {
                                // Retrieve the bubbled end and free end of the reference plane
                                XYZ p1 = refPlane.BubbleEnd;
                                XYZ p2 = refPlane.FreeEnd;
                                Line line = Line.CreateBound(p1, p2);

                                // Check if this PlanarFace intersects the line in the plane
                                if (planarFace.Intersect(line) == SetComparisonResult.Overlap)
                                {
                                    return planarFace;
                                }
                            }
                        }
                    }
                }
            }
            return null;
        }

        private PlanarFace findFace(Extrusion pBox, XYZ normal)
        {
            // Create geometry options that compute references
            Options options = new Options();
            options.ComputeReferences = true;

            GeometryElement geometryElement = pBox.get_Geometry(options);
            foreach (GeometryObject geomObj in geometryElement)
            {
                if (geomObj is Solid)
                {
                    Solid solid = geomObj as Solid;
                    FaceArray faces = solid.Faces;

                    foreach (Face face in faces)
                    {
                        // Attempt to cast to PlanarFace
                        PlanarFace planarFace = face as PlanarFace;
                        if (planarFace != null)
                        {
                            // Check if the face normal is close to the desired normal
                            if (planarFace.FaceNormal.IsAlmostEqualTo(normal))
                            {
                                // The first face whose normal matches is returned, in the order
                                // the faces come from the geometry. The method returns null if
                                // none matches, and the callers dereference the result without
                                // checking.
                                return planarFace;
                            }
                        }
                    }
                }
            }
            return null;
        }
    }
}
