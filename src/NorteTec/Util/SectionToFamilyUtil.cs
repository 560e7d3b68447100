/*
 * Builds Revit structural framing or column families from a dynamic section description whose
 * "aux" member holds a "polygons" list. The model-based MakeFamily sends columns to
 * CreateFamilyService and every other type to the document-based overload. That overload creates a
 * family document from the beam template, sweeps each profile between the "Left" and "Right"
 * reference planes, sets the category, then saves the .rfa and loads it into the project.
 * routeShape picks the profile builder: circular shapes become two-arc loops in makeArcSweep, and
 * other shapes become straight-edged loops through makePoints and createProfile.
 */
using Autodesk.Revit.DB;
using CreateRevitFamilies.Models;
using CreateRevitFamilies.RvtFamily;
using Microsoft.CSharp.RuntimeBinder;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using NorteTec.Models;
using NorteTec.Services;
using NorteTec.Util;
using ElleTro;
using System;
using System.IO;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;
using Autodesk.Revit.DB.Structure;

namespace NorteTec.Util
{
    public class SectionToFamilyUtil
    {
        /// <summary>
        /// Shared static state: the document-based MakeFamily sets it from
        /// SkyCivToRevitService.revit_unit_system, and routeShape then overwrites it with the model
        /// unit system when that is "metric" or "imperial".
        /// </summary>
        public static string unit_system;
        /// <summary>
        /// For columns the first returned item is the status string from CreateFamilyService, and
        /// the family is loaded only when it equals "Success". For other types it is the path
        /// returned by the document-based overload, together with the family that overload loaded.
        /// </summary>
        public static (string familyFilePath, Family fam) MakeFamily(FamilyCreationModel familyCreationModel)
        {
            // GetDirectoryName drops the project file name, so a project saved as model.rvt in
            // folder X with FamilyName "W10" gives X\W10.rfa.
            string family_path = Path.GetDirectoryName(familyCreationModel.RevitDoc.PathName) + @"\"+ familyCreationModel.FamilyName+".rfa";
            Family family = null;
            string contents = null;
          
            
            if (familyCreationModel.StructuralType == StructuralType.Column)
            {
                contents = new CreateFamilyService().CreateFamily(familyCreationModel);
            }
            else
            {
                (contents, family) = MakeFamily(familyCreationModel.RevitDoc, familyCreationModel.FamilyDoc, familyCreationModel.Section, familyCreationModel.StructuralType.ToString());
            }

            if (contents != null && contents == "Success")
            {
                
                // LoadFamily's out parameter replaces the family variable with the loaded family.
                familyCreationModel.RevitDoc.LoadFamily(family_path, out family);
            }
              
            return (contents, family);

        }
        /// <summary>
        /// The incoming fdoc is not used; a new family document replaces it whenever the .rfa file
        /// does not exist yet. If the file already exists, it is loaded as it is and no geometry is
        /// rebuilt.
        /// </summary>
        public static (string, Family) MakeFamily(Document doc, Document fdoc, dynamic section , string structuralType)
        {

            
            List<string> formed_filled = new List<string>();
            string file_name = (string)(section["name"] + "_" + structuralType);
            // Each character Windows forbids in file names becomes "_", e.g. section name "1/2
            // pipe" with type "beam" gives "1_2 pipe_beam".
            file_name = System.Text.RegularExpressions.Regex.Replace(file_name, @"[\\/:*?""<>|]", "_");
            
            // extractPathInst is joined without a separator, so it must already end with one.
            string family_path = SkyCivToRevitService.extractPathInst + file_name+".rfa";
            

            Family family = null;
            if (!File.Exists(family_path))
            {
                // Both columns and framing start from the beam template; only the category set
                // below tells them apart.
                fdoc = doc.Application.NewFamilyDocument(RevitApp.FAMILY_BEAM_TEMPLATE);
                Transaction transaction = new Transaction(fdoc, "Create Sectional Family");

                if (!formed_filled.Contains(file_name))

                {
                    // Sweeps and the category change edit fdoc, so they must run inside this open
                    // transaction, and it is committed before SaveAs.
                    transaction.Start();
                    unit_system = SkyCivToRevitService.revit_unit_system;
                    // When aux is null no geometry is made, but the family is still categorised,
                    // saved and loaded.
                    if (section.aux != null)
                    {
                       routeShape(fdoc,   section.aux );
                    }
                    Family ownerFamily = fdoc.OwnerFamily;

                    // The comparison is with lower-case "column", so any other spelling, "Column"
                    // included, gives a structural framing family.
                    if (structuralType == StructuralType.Column.ToString().ToLower())
                    {
                        ownerFamily.FamilyCategory = Category.GetCategory(fdoc, new ElementId((int)BuiltInCategory.OST_StructuralColumns));
                    }
                    else
                    {
                        ownerFamily.FamilyCategory = Category.GetCategory(fdoc, new ElementId((int)BuiltInCategory.OST_StructuralFraming));
                    }

                    transaction.Commit();


                    // Save the family
                    fdoc.SaveAs(family_path);
                    doc.LoadFamily(family_path, out family);

                }
            }
            else
            {
                // The family an earlier merge saved is loaded into this project as it is.
                doc.LoadFamily(family_path, out family);
            }
            formed_filled.Add(file_name);
            return (family_path, family);

        }
        /// <summary>
        /// Works in sweeps created on doc rather than in its return value, which is null on every
        /// path. The unit system picks millimetres for "metric" and inches for "imperial"; any
        /// other value leaves the factor at 0.0.
        /// </summary>
        public static Sweep routeShape(Document doc, dynamic section_points)
        {
            dynamic section_data = section_points["polygons"];
            string model_unit_system = SkyCivToRevitService.unit_system;
            double conv_factor = 0.0;
            // Lower-casing lets "Metric" or "IMPERIAL" match; a null unit system would make
            // ToLower throw.
            if (model_unit_system.ToLower() == "metric")
            {
                
                conv_factor = BaseUtil.GetConversionUnit(UnitsEnum.MILLIMETERS, "to");
                unit_system = model_unit_system;
                
            }
            else if (model_unit_system.ToLower() == "imperial")
            {
                conv_factor = BaseUtil.GetConversionUnit(UnitsEnum.INCHES, "to");
                unit_system = model_unit_system;
            }

            // Only the first polygon's shape decides the route, so all polygons of a section
            // follow the same builder.
            dynamic shape_type = section_data[0]["shape"];

            if (shape_type == "hollow circle" || shape_type == "circle")
            {
                makeArcSweep(doc, section_points, conv_factor);
            }

            else
            {
                // Each polygon becomes its own solid sweep, so a section with two outlines yields
                // two sweeps.
                foreach (List<XYZ> polygon in makePoints(section_points, conv_factor))
                {
                    CurveArray profile = createProfile(polygon);
                    CreateSweep(doc, profile);
                }
            }

            return null;

        }

        /// <summary>
        /// Draws a circle of diameter D centred at the origin from two half arcs: rc1 runs from
        /// (-r,0) to (r,0) through (0,r), and rc2 returns through (0,-r). For "hollow circle" a
        /// second loop of radius r - t is swept as a void, which cuts out the core; e.g. D = 100
        /// and t = 5 give radii 50 and 45 before conversion.
        /// </summary>
        public static void makeArcSweep(Document doc, object section_points, double conv_factor)
        {
            CurveArray prof = new CurveArray();

            dynamic section_data = (((dynamic)section_points)["polygons"]);
            dynamic section_data_display = section_data[0];
            double d = (double)(section_data_display["dimensions"]["D"]["value"]);
            double d1 = (d * conv_factor);

            XYZ basez = new XYZ(0, 0, 0);
            XYZ basex = new XYZ(d1 / 2, 0, 0);
            XYZ basey = new XYZ(-d1 / 2, 0, 0);
            XYZ basey1 = new XYZ(0, d1 / 2, 0);
            XYZ basey2 = new XYZ(0, -d1 / 2, 0);
            Arc rc1 = Arc.Create(basey, basex, basey1);
            Arc rc2 = Arc.Create(basex, basey, basey2);

            // Add the curve segments to a CurveArray
            prof.Append(rc1);

            prof.Append(rc2);

            CreateSweep(doc, prof);

            if (section_data_display["shape"] == "hollow circle")
            {
                CurveArray prof1 = new CurveArray();
                double t = (double)(section_data_display["dimensions"]["t"]["value"]) * conv_factor;
                basex = new XYZ(d1 / 2 - t, 0, 0);
                basey = new XYZ(-(d1 / 2 - t), 0, 0);
                basey1 = new XYZ(0, d1 / 2 - t, 0); 
                basey2 = new XYZ(0, -(d1 / 2 - t), 0); 

                rc1 = Arc.Create(basey, basex, basey1);
                rc2 = Arc.Create(basex, basey, basey2);

                prof1.Append(rc1);
                prof1.Append(rc2);

                CreateSweep(doc, prof1, false);
            }
            

        }

        /// <summary>
        /// Each polygon gets a new curve array with no curves appended, which is handed to
        /// CreateSweep; any exception is written to the console and the loop goes on with the next
        /// polygon.
        /// </summary>
        public static void makeLineFilletSweep(Document doc, object section_points, double conv_factor)
        {

            foreach (var polygon in ((dynamic)section_points)["polygons"])
            {
                // Define the outer profile
                CurveArray prof = new CurveArray();

                try
                {
                    CreateSweep(doc, prof);
                }catch(System.Exception e)
                {
                    System.Console.Write(e);
                }

            }
        }

        /// <summary>
        /// Each point is read as [x, y, tag]. The scan starts one past the start index and returns
        /// the first index tagged "filletStartEnd", or 999 when none follows; tags [regular,
        /// filletStartEnd, dontShow, filletStartEnd] with start 1 give 3.
        /// </summary>
        internal static int findFilletEnd(int fillet_start_index, dynamic points)
        {
            var points_count = points.Count;
            var k = fillet_start_index + 1;
            
            while (k < points_count)
            {
                if (points[k][2] == "filletStartEnd")
                {
                    return k;
                }
                k += 1;

            }

            return 999;
        }

        /// <summary>
        /// The scan starts two past the start index and looks for a "dontShow" tag, returning 999
        /// when none is found; with the tags above, start 0 gives 2 and start 1 gives 999.
        /// </summary>
        internal static int findFilletMiddle(int fillet_start_index, dynamic points)
        {
            var points_count = points.Count;

            var k = fillet_start_index + 2;
           

            while (k < points_count)
            {
                if (points[k][2] == "dontShow")
                {
                    return k;
                }
                k += 1;
            }

            return 999;
        }

        /// <summary>
        /// Keeps only points tagged "regular" or "filletStartEnd", so "dontShow" points are dropped
        /// and a fillet is spanned by one straight edge between its end points. Coordinates are
        /// scaled by conv_factor at z = 0, e.g. [10, 20, "regular"] with factor f becomes (10f,
        /// 20f, 0).
        /// </summary>
        public static List<List<XYZ>> makePoints(dynamic section_points, double conv_factor)
        {
            List<List<XYZ>> formed_points = new List<List<XYZ>>();

            foreach (var polygon in section_points["polygons"])
            {
                List<XYZ> polygon_points = new List<XYZ>();

                dynamic points = polygon["points_centroid_shifted"];

                foreach (var p in points)
                {
                    if (p[2] == "regular" || p[2] == "filletStartEnd")
                    {
                        polygon_points.Add(new XYZ(conv_factor * p[0].Value, conv_factor * p[1].Value, 0));
                    }
                }
                formed_points.Add(polygon_points);
            }
            return formed_points;
        
        }
        /// <summary>
        /// Closes the loop by joining each point to the one before it, with index 0 joined to the
        /// last point, so A, B, C, D give D→A, A→B, B→C and C→D. A segment CreateBound rejects,
        /// such as two coincident points, is printed and left out of the loop.
        /// </summary>
        public static CurveArray createProfile(List<XYZ> points)
        {
            List<XYZ> polygon = points;
            CurveArray profile = new CurveArray();
            int Count = polygon.Count;
            for (int i = 0; i < Count; i++)
            {
                int j = i == 0 ? Count - 1 : i - 1;
                try
                {
                    profile.Append(Line.CreateBound(polygon[j], polygon[i]));
                }catch (System.Exception e) {
                    Console.WriteLine(e);
                }
            }
            
            return profile;
        }
        /// <summary>
        /// Extrudes the loop one internal unit (one foot in Revit) from the sketch plane named
        /// "Lower Ref. Level", which must exist in the family for the sketch plane to be non-null.
        /// </summary>
        public static Extrusion CreateExtrusion(Document doc, CurveArray polygon)
        {
            Autodesk.Revit.Creation.FamilyItemFactory factory = doc.FamilyCreate;
            SketchPlane sketchPlane = FindElement(doc, typeof(SketchPlane), "Lower Ref. Level") as SketchPlane;
            CurveArrArray profile = new CurveArrArray();
            profile.Append(polygon);

            double extrusionLength = 1;
            // Create the extrusion
            Extrusion extrusionFeature = factory.NewExtrusion(true, profile, sketchPlane, extrusionLength);

            return extrusionFeature;
        }

        /// <summary>
        /// The profile lies on a new sketch plane through the origin with normal Z, and the path
        /// runs from the origin of the "Left" reference plane to that of "Right", so the template
        /// must contain both planes. After the sweep, an "extrusion_length" length parameter is
        /// added when the family lacks it. Any exception is printed and rethrown, which leaves the
        /// caller's transaction to deal with it.
        /// </summary>
        public static Sweep CreateSweep(Document doc, CurveArray polygon, bool isSolid = true)
        {
            var factory = doc.FamilyCreate;
            XYZ profilePointRef = XYZ.BasisZ;
            SketchPlane profileSketch = CreateSketchPlane(doc, profilePointRef, XYZ.Zero);
            ReferencePlane left_ref = FindElement(doc, typeof(ReferencePlane), "Left") as ReferencePlane;
            ReferencePlane right_ref = FindElement(doc, typeof(ReferencePlane), "Right") as ReferencePlane;

            var origin1 = left_ref.GetPlane().Origin;
            var origin2 = right_ref.GetPlane().Origin;

            
            CurveArrArray loops = new CurveArrArray();
            loops.Append(polygon);

            SweepProfile prof = doc.Application.Create.NewCurveLoopsProfile(loops);

            CurveArray path = new CurveArray();
            path.Append(Line.CreateBound(origin1, origin2));
            try
            {
                Sweep sweep = factory.NewSweep(isSolid, path, profileSketch, prof, 0, ProfilePlaneLocation.Start);

                var mgr = doc.FamilyManager;
                if (!FamilyHasParameter(mgr, "extrusion_length"))
                {
                    var param = mgr.get_Parameter("extrusion_length");
                    if (param == null)
                    {
                        // The last argument true makes "extrusion_length" an instance parameter,
                        // in the Data group.
                        param = mgr.AddParameter("extrusion_length", GroupTypeId.Data, SpecTypeId.Length, true);
                    }
                }

                if (!FamilyHasParameter(mgr, "Top Level"))
                {
                    Category category = Category.GetCategory(doc, new ElementId((int)BuiltInCategory.OST_Levels));
                }
            }catch (System.Exception e) { 
                Console.WriteLine(e);  
                throw;
            }
            return null;
        }
        /// <summary>
        /// Both steps throw instead of returning null, so callers always get a usable sketch plane.
        /// </summary>
        internal static SketchPlane CreateSketchPlane(Document m_familyDocument, XYZ normal, XYZ origin)
        {
            var plane = Plane.CreateByNormalAndOrigin(normal, origin);
            if (plane == null)
            {
                throw new Exception("Create the geometry plane failed.");
            }

            SketchPlane sketchPlane = SketchPlane.Create(m_familyDocument, plane);
            if (sketchPlane == null)
            {
                throw new Exception("Create the sketch plane failed.");
            }
            return sketchPlane;
        }

        /// <summary>
        /// Flattens the bubble end to z = 0 and returns an unbound line along the plane's direction
        /// through that point.
        /// </summary>
        Line GetReferencePlaneLine(ReferencePlane plane)
        {
            XYZ bubbleEnd = new XYZ(plane.BubbleEnd.X, plane.BubbleEnd.Y, 0);
            Line line = Line.CreateUnbound(bubbleEnd, plane.Direction);

            return line;
        }

        /// <summary>
        /// Returns the first element of the given class whose name matches exactly, case included,
        /// or null when none does.
        /// </summary>
        public static Element FindElement(Document doc, Type targetType, string targetName)
        {
            return new FilteredElementCollector(doc).OfClass(targetType).FirstOrDefault(e => e.Name.Equals(targetName));
        }

        /// <summary>
        /// Matches definition names exactly and case-sensitively, scanning every family parameter
        /// until one matches.
        /// </summary>
        public static bool FamilyHasParameter(FamilyManager fmgr, string parameterName)
        {
            FamilyParameterSet parameterSet = fmgr.Parameters;
            bool hasParameter = false;
            foreach (FamilyParameter fp in parameterSet)
            {
                if (fp.Definition.Name.Equals(parameterName))
                {
                    return true;
                }
            }

            return hasParameter;
        }
    }

}
