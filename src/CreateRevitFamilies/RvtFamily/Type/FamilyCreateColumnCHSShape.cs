/*
 * Builds a Revit column family for a circular hollow section. Execute reads the outer diameter D
 * and wall thickness t from the first polygon of the section's aux data and converts them. Then,
 * inside one transaction on the family document, it moves the reference planes, extrudes a
 * ring-shaped profile, aligns the profile's end faces to the reference levels, adds D and t as
 * type parameters and labels dimensions with them. The order matters because each step reads state
 * left by an earlier one: AddReferencePlanes fills pts, which CreateSolid reads, and AddDimensions
 * finds planes and parameters by the names given before it runs. After the commit, the family is
 * saved as an .rfa file beside the project document.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Autodesk.Revit.ApplicationServices;
using Autodesk.Revit.Attributes;
using Autodesk.Revit.DB;
using Autodesk.Revit.UI;
using CreateRevitFamilies.Models;

namespace CreateRevitFamilies.RvtFamily.Type
{
    /// <summary>
    /// Column family builder for the circular hollow shape. It uses the unit system and
    /// ConversionFactor held by the base class, and it keeps the Revit documents and the section
    /// sizes in fields so the private steps called from Execute can share them.
    /// </summary>
    public class FamilyCreateColumnCHSShape : FamilyCreateColumnBaseShape, IFamilyCreateColumnShape
    {

        /// <summary>
        /// Used only to build the CurveArrArray that holds the profile loops.
        /// </summary>
        private Autodesk.Revit.ApplicationServices.Application _rvtApp;
        private Autodesk.Revit.DB.Document _rvtDoc;
        private Autodesk.Revit.DB.Document _fDoc;
        /// <summary>
        /// Outer diameter, already passed through ConvertValue; the planes, the profile and the D
        /// parameter all derive from it.
        /// </summary>
        private double D;
        private double t = 0;
               
        /// <summary>
        /// Filled by AddReferencePlanes with the origin and four axis points at ±D/2. CreateSolid
        /// reads the lowest Y from it, so AddReferencePlanes must run first.
        /// </summary>
        private XYZ[] pts = null; 
        private List<XYZ> points = null;

        /// <summary>
        /// CalculateConversionFactor must run here because ConvertValue and ConversionFactor are
        /// used throughout Execute.
        /// </summary>
        public FamilyCreateColumnCHSShape(string unit_system, string family_name)
        {
            this.UnitSystem = unit_system;
            this.FamilyName = family_name;
            CalculateConversionFactor(unit_system);
        }

        /// <summary>
        /// Returns Succeeded once the family is saved. An exception from any step leaves the method
        /// without a commit or a save.
        /// </summary>
        public Result Execute(FamilyCreationModel familyCreationModel)
        {
		    this._rvtApp = familyCreationModel.RevitApp;
		    var rvtDoc = familyCreationModel.RevitDoc;
		    var fDoc = familyCreationModel.FamilyDoc;
		    dynamic section = familyCreationModel.Section;
		    this._rvtDoc = rvtDoc;
		    this._fDoc = fDoc;

		    FamilyDoc = fDoc;
            List<string> errorMessages = new List<string>();

            string filePath;
            string tfamilyName = this.FamilyName;
            // The family file is written to the folder of the project document, named after
            // FamilyName.
            filePath = Path.GetDirectoryName(this._rvtDoc.PathName) + "\\" + tfamilyName + ".rfa";

            // This local Transaction hides the thickness field, so within Execute the thickness
            // has to be written as this.t.
            Transaction t = new Transaction(fDoc, "Create Sectional Family");
            
            t.Start();                            

            // read section dimensions
            dynamic dimensions = section.aux["polygons"][0]["dimensions"];
            // D and t must be set before AddReferencePlanes and CreateSolid, which build all
            // geometry from them.
            this.D = ConvertValue(dimensions["D"]["value"].Value);
            this.t = ConvertValue(dimensions["t"]["value"].Value);

            // add reference planes
            AddReferencePlanes(section);

            // create the hollow section
            Extrusion extrusion = CreateSolid(section);

            // add alignment
            this.AddAlignments(extrusion);

            // add parameterss
            AddParameters(section);

            // set dimensions
            AddDimensions();

            t.Commit();

            fDoc.SaveAs(filePath);

            return Result.Succeeded;
        }

        /// <summary>
        /// Puts Back and Front at Y = ±D/2 and Left and Right at X = ±D/2 in the lower level plan.
        /// It also adds an OffsetH plane one wall thickness inside Back, so that AddDimensions can
        /// bind the planes to D and t.
        /// </summary>
        private void AddReferencePlanes(dynamic section)
        {
            // get the polygons from section model
            dynamic aux = section.aux;

            // get the dimensions of the first polygon
            dynamic polygons = aux["polygons"][0]["dimensions"];

            points = new List<XYZ>();
            XYZ e = new XYZ(0,0,0);
            XYZ s = new XYZ(D/2,0,0);
            XYZ o = new XYZ(-D/2, 0, 0);
            XYZ n = new XYZ(0, D / 2, 0);
            XYZ w = new XYZ(0, -D / 2, 0);
            points.Add(e);
            points.Add(s);
            points.Add(o);
            points.Add(w);
            points.Add(n);
		    pts = points.ToArray();
		    // For D = 0.5 these give ymin = xmin = -0.25 and ymax = xmax = 0.25, the outer extents
		    // of the circle in Y and X.
		    double ymin = (from XYZ p in pts select p.Y).Min();
		    double ymax = (from XYZ p in pts select p.Y).Max();
		    double xmin = (from XYZ p in pts select p.X).Min();
		    double xmax = (from XYZ p in pts select p.X).Max();

            View lvlView = findElement(typeof(ViewPlan), "Lower Ref. Level") as View;

            // make sure dimension constraints are respected using Left and Right ref planes as bounds
            // west
            ReferencePlane refPlane = findElement(typeof(ReferencePlane), "Back") as ReferencePlane;
            // Back is rebuilt at Y = ymax (D/2) and keeps its X and Z extents. It is renamed
            // "Back" so that AddDimensions can find the new plane by name.
            XYZ p1 = new XYZ(refPlane.BubbleEnd.X, ymax, refPlane.BubbleEnd.Z);
            XYZ p2 = new XYZ(refPlane.FreeEnd.X,  ymax, refPlane.FreeEnd.Z);
            // Left and Right are deleted and recreated in the same way as Back, and each new plane
            // is given the old name again so later name lookups find the new element.
            _fDoc.Delete(refPlane.Id);
            refPlane = this._fDoc.FamilyCreate.NewReferencePlane(p1, p2, XYZ.BasisZ, lvlView);
            refPlane.Name = "Back";

            // east
            ReferencePlane refPlaneE = findElement(typeof(ReferencePlane), "Front") as ReferencePlane;
            // Front is moved in place to Y = ymin (-D/2) rather than being recreated.
            refPlaneE.BubbleEnd = new XYZ(refPlaneE.BubbleEnd.X, ymin, refPlaneE.BubbleEnd.Z);
            refPlaneE.FreeEnd = new XYZ(refPlaneE.FreeEnd.X, ymin, refPlaneE.FreeEnd.Z);

            // OffsetH lies at Back's Y minus t, on the inner face of the wall. For example, D =
            // 0.5 and t = 0.02 place it at Y = 0.23.
            XYZ pH = new XYZ(refPlane.BubbleEnd.X, refPlane.BubbleEnd.Y - this.t , refPlane.BubbleEnd.Z);
            XYZ pHH = new XYZ(refPlane.FreeEnd.X, refPlane.FreeEnd.Y -this.t, refPlane.FreeEnd.Z);
            ReferencePlane refPlaneH = this._fDoc.FamilyCreate.NewReferencePlane(pH, pHH, XYZ.BasisZ, lvlView);
            refPlaneH.Name = "OffsetH";

            // south
            ReferencePlane refPlaneS = findElement(typeof(ReferencePlane), "Left") as ReferencePlane;
            XYZ p3 = new XYZ(xmin, refPlaneS.BubbleEnd.Y, refPlaneS.BubbleEnd.Z);
            XYZ p4 = new XYZ(xmin, refPlaneS.FreeEnd.Y, refPlaneS.FreeEnd.Z);
            _fDoc.Delete(refPlaneS.Id);
            refPlaneS = this._fDoc.FamilyCreate.NewReferencePlane(p3, p4, XYZ.BasisZ, lvlView);
            refPlaneS.Name = "Left";

            // north
            ReferencePlane refPlaneN = findElement(typeof(ReferencePlane), "Right") as ReferencePlane;
            XYZ p5 = new XYZ(xmax, refPlaneN.BubbleEnd.Y, refPlaneN.BubbleEnd.Z);
            XYZ p6 = new XYZ(xmax, refPlaneN.FreeEnd.Y, refPlaneN.FreeEnd.Z);
            _fDoc.Delete(refPlaneN.Id);
            refPlaneN = this._fDoc.FamilyCreate.NewReferencePlane(p5, p6, XYZ.BasisZ, lvlView);
            refPlaneN.Name = "Right";
        }

        /// <summary>
        /// Extrudes the ring profile on the sketch plane of "Reference Plane", then moves the
        /// extrusion in Y only. The move is the gap between the lowest Y in pts (-D/2) and the
        /// converted minimum Y of the bounding box.
        /// </summary>
        private Extrusion CreateSolid(dynamic section)
        {
            CurveArrArray profile = this.createProfileCHSShape(section);
            // create the solid =>  default length is 4m
		    ReferencePlane refPlane = findElement(typeof(ReferencePlane), "Reference Plane") as ReferencePlane;
		    SketchPlane sketchPlane = SketchPlane.Create(this._fDoc, refPlane.GetPlane());
		    // The non-metric length also goes through ConvertValue, so both branches yield a
		    // length in the document's internal units.
		    double extrusionLength = ConvertValue( this.UnitSystem == "metric" ? 4000 : 157.4803);
		    bool isSolid = true;
		    Extrusion extrusion = this._fDoc.FamilyCreate.NewExtrusion(isSolid, profile, sketchPlane, extrusionLength);
		    ElementId viewId = extrusion.OwnerViewId;
		    View view = (View)this._fDoc.GetElement(viewId);
		    // The bounding box is read in the extrusion's owner view, and its minimum Y sets the
		    // move below onto the Front plane. The value is taken back to section units by
		    // ConversionFactor and rounded to two decimals before ConvertValue is applied.
		    BoundingBoxXYZ box = extrusion.get_BoundingBox(view);
		    XYZ min = box.Min;
		    double wp = min.Y;
		    wp = Math.Round(wp / ConversionFactor, 2);

            dynamic centroidPoint = section["aux"]["centroid_point"];
            // Only the Y component is nonzero. If the box minimum converts back to exactly -D/2,
            // the move vector is zero.
            XYZ p = new XYZ(0, pts.Min(q => q.Y) - ConvertValue(wp), 0);
            Autodesk.Revit.DB.ElementTransformUtils.MoveElement(
                this._fDoc, extrusion.Id, p);
		    return extrusion;           
        }

        /// <summary>
        /// Builds two concentric circles centred on the origin, each made of two half arcs. The
        /// outer circle has radius D/2 and the inner circle radius D/2 - t; the inner loop becomes
        /// the hole of the solid extrusion. The inner radius stays positive only while t &lt; D/2.
        /// </summary>
        private CurveArrArray createProfileCHSShape(dynamic section)
        {
            // closed CHS
            CurveArray p1 = new CurveArray();
            double D = this.D;
            XYZ e = new XYZ(0, 0, 0);
            XYZ s = new XYZ(D / 2, 0, 0);
            XYZ o = new XYZ(-D / 2, 0, 0);
            XYZ n = new XYZ(0, D / 2, 0);
            XYZ w = new XYZ(0, -D / 2, 0);
            // Arc.Create takes two end points and a point on the arc. The first arc runs from -D/2
            // to +D/2 through the top point, and the second returns through the bottom point,
            // which closes the loop.
            Arc arc1 = Arc.Create(o, s, n);
            Arc arc2 = Arc.Create(s, o, w);
            p1.Append(arc1);
            p1.Append(arc2);
            // open CHS
            CurveArray p2 = new CurveArray();
            double t = this.t;
            // For D = 0.5 and t = 0.02, the inner points sit at ±0.23 on each axis.
            s = new XYZ((D - 2 * t) / 2, 0, 0);
            o = new XYZ(-(D - 2 * t) / 2, 0, 0);
            n = new XYZ(0, (D - 2 * t) / 2, 0);
            w = new XYZ(0, -(D - 2 * t) / 2, 0);
            arc1 = Arc.Create(o, s, n);
            arc2 = Arc.Create(s, o, w);
            p2.Append(arc1);
            p2.Append(arc2);

            CurveArrArray profile = this._rvtApp.Create.NewCurveArrArray();
            profile.Append(p1);
            profile.Append(p2);       


            return profile;
        }



        /// <summary>
        /// Locks the extrusion's top face to the upper level and its bottom face to the lower level
        /// in the Front view, so the column height follows the levels.
        /// </summary>
        private void AddAlignments(Extrusion pBox)
        {
            View viewFront = findElement(typeof(View), "Front") as View;

            Autodesk.Revit.DB.Level levelUpper = findElement(typeof(Autodesk.Revit.DB.Level), "Upper Ref Level") as Autodesk.Revit.DB.Level;
            Reference refUpper = levelUpper.GetPlaneReference();

            // The top and bottom faces are the only planar faces of the extrusion; the curved
            // sides are not PlanarFace and are passed over.
            PlanarFace faceTop = findFace(pBox, new XYZ(0, 0, 1));
            Reference refTop = faceTop.Reference;

            Autodesk.Revit.DB.Level levelLower = findElement(typeof(Autodesk.Revit.DB.Level), "Lower Ref. Level") as Autodesk.Revit.DB.Level;
            Reference refLower = levelLower.GetPlaneReference();

            PlanarFace faceLower = findFace(pBox, new XYZ(0, 0, -1));
            Reference refLow = faceLower.Reference;


            // If either alignment fails, only a console message is written and creation continues
            // without that constraint.
            try
            {
                this._fDoc.FamilyCreate.NewAlignment(viewFront, refUpper, refTop);

                this._fDoc.FamilyCreate.NewAlignment(viewFront, refLower, refLow);
            }
            catch (Exception)
            {
                Console.WriteLine("Problem in creating new alignments");
            }


            View viewPlan = findElement(typeof(ViewPlan), "Lower Ref. Level") as View;
        }

        /// <summary>
        /// Adds D and t as type parameters (isInstance is false) of length type and sets them to
        /// the current sizes. AddDimensions looks up these same names to label its dimensions, so
        /// this step must come first.
        /// </summary>
        private void AddParameters(dynamic section) {
            FamilyParameter paramD = _fDoc.FamilyManager.AddParameter("D", GroupTypeId.Geometry, SpecTypeId.Length, false);
            FamilyParameter paramT = _fDoc.FamilyManager.AddParameter("t", GroupTypeId.Geometry, SpecTypeId.Length, false);

            // set parameters
            _fDoc.FamilyManager.Set(paramD, this.D);
            _fDoc.FamilyManager.Set(paramT, this.t);
        }

        /// <summary>
        /// Draws two dimensions in the lower level plan. Back to OffsetH measures t, and Front to
        /// Back (-D/2 to +D/2) measures D; labelling each one ties the plane spacing to the
        /// matching parameter.
        /// </summary>
        private void AddDimensions()
        {
            View viewPlan = findElement(typeof(ViewPlan), "Lower Ref. Level") as View;

            ReferencePlane refWest = findElement(typeof(ReferencePlane), "Left") as ReferencePlane;
            ReferencePlane refEast = findElement(typeof(ReferencePlane), "Right") as ReferencePlane;
            ReferencePlane refFront = findElement(typeof(ReferencePlane), "Front") as ReferencePlane;
            ReferencePlane refBack = findElement(typeof(ReferencePlane), "Back") as ReferencePlane;
            ReferencePlane refHeightOffset = findElement(typeof(ReferencePlane), "OffsetH") as ReferencePlane;

            // make wall offset represent width proper value
            XYZ p1 = refBack.FreeEnd;
            XYZ p2 = refHeightOffset.FreeEnd;
            // Both ends are the planes' FreeEnd points, so the dimension line runs across the two
            // parallel planes. For D = 0.5 and t = 0.02 the ends differ by 0.02 in Y.
            Line lineH = Line.CreateBound(p1, p2);
            ReferenceArray refArrH = new ReferenceArray();
            refArrH.Append(refBack.GetReference());
            refArrH.Append(refHeightOffset.GetReference());
            Dimension dimH = this._fDoc.FamilyCreate.NewDimension(viewPlan, lineH, refArrH);
            FamilyParameter famTH = _fDoc.FamilyManager.get_Parameter("t");
            dimH.FamilyLabel = famTH;

            p1 = refFront.FreeEnd;
            p2 = refBack.FreeEnd;
            Line lineV = Line.CreateBound(p1, p2);
            ReferenceArray refArrV = new ReferenceArray();
            refArrV.Append(refFront.GetReference());
            refArrV.Append(refBack.GetReference());
            Dimension dimV = this._fDoc.FamilyCreate.NewDimension(viewPlan, lineV, refArrV);
            FamilyParameter famTV = _fDoc.FamilyManager.get_Parameter("D");
            dimV.FamilyLabel = famTV;
        }

        /// <summary>
        /// Adds three named types with fixed width, depth and two thickness values, each given in
        /// section units.
        /// </summary>
        private void addTypes() {
            addType("600x900", 600.0, 900.0, 150.0, 225.0);
            addType("1000x300", 1000.0, 300.0, 250.0, 75.0);
            addType("600x600", 600.0, 600.0, 150.0, 150.0);
        }

        /// <summary>
        /// NewType makes the new type current, so the Set calls write to it. Each value is passed
        /// through ConvertValue, and any parameter name that the family lacks is skipped without
        /// error.
        /// </summary>
        private void addType(string name, double w, double d, double tw, double td) {
            FamilyManager mgr = _rvtDoc.FamilyManager;
            FamilyType newType = mgr.NewType(name);

            FamilyParameter paramW = mgr.get_Parameter("Width");
            double wVal = ConvertValue(w);
            if (null != paramW) {
                mgr.Set(paramW, wVal);
            }

            FamilyParameter paramD = mgr.get_Parameter("Depth");
            double dVal = ConvertValue(d);
            if (null != paramD) {
                mgr.Set(paramD, dVal);
            }

            FamilyParameter paramTw = mgr.get_Parameter("Tw");
            double twVal = ConvertValue(tw);
            if (null != paramTw) {
                mgr.Set(paramTw, twVal);
            }

            FamilyParameter paramTd = mgr.get_Parameter("Td");
            double tdVal = ConvertValue(td);
            if (null != paramTd) {
                mgr.Set(paramTd, tdVal);
            }

        }

        /// <summary>
        /// Same as the four-value overload but writes only Width and Depth, through the family
        /// document's manager.
        /// </summary>
        private void addType(string name, double w, double d) {
            FamilyManager mgr = _fDoc.FamilyManager;
            FamilyType newType = mgr.NewType(name);

            FamilyParameter paramW = mgr.get_Parameter("Width");
            double wVal = ConvertValue(w);
            if (null != paramW) {
                mgr.Set(paramW, wVal);
            }

            FamilyParameter paramD = mgr.get_Parameter("Depth");
            double dVal = ConvertValue(d);
            if (null != paramD) {
                mgr.Set(paramD, dVal);
            }
 
        }


        /// <summary>
        /// Among planar faces with the given normal, returns the first one that the bounded line
        /// through the plane's two ends intersects with a Subset result, or null if none does.
        /// </summary>
        private PlanarFace findFace(Extrusion pBox, XYZ normal, ReferencePlane refPlane)
        {
            Options opt = new Options();
            // Face references are computed only when this is set, and the alignment code needs
            // face.Reference.
            opt.ComputeReferences = true;
			
			GeometryElement geoElement = pBox.get_Geometry(opt);
			
			foreach (GeometryObject geoObject in geoElement)
			{
				if (geoObject is Solid){
					Solid solid = geoObject as Solid;
					FaceArray faceArray = solid.Faces;
					
					foreach (Face face in faceArray)
					{
						PlanarFace pFace = face as PlanarFace;
						if ((pFace != null) && (pFace.FaceNormal.IsAlmostEqualTo(normal)))
						{
							XYZ p1 = refPlane.BubbleEnd;
							XYZ p2 = refPlane.FreeEnd;
							Line line = Line.CreateBound(p1, p2);
							
							SetComparisonResult result = face.Intersect(line);
							if (SetComparisonResult.Subset == result){
								return pFace;
							}
						}
					}
				}
			}

            return null;
        }

        /// <summary>
        /// Returns the first planar face of any solid whose normal is almost equal to the given
        /// vector, or null when no face matches.
        /// </summary>
        private PlanarFace findFace(Extrusion pBox, XYZ normal)
        {
            Options opt = new Options();
            opt.ComputeReferences = true;

            GeometryElement geoElement = pBox.get_Geometry(opt);

            foreach (GeometryObject geoObject in geoElement)
            {
                if (geoObject is Solid)
                {
                    Solid solid = geoObject as Solid;
                    FaceArray faceArray = solid.Faces;

                    foreach (Face face in faceArray)
                    {
                        PlanarFace pFace = face as PlanarFace;
                        if ((pFace != null) && (pFace.FaceNormal.IsAlmostEqualTo(normal)))
                            return pFace;
                    }
                }
            }

            return null;
        }

    }
} 
