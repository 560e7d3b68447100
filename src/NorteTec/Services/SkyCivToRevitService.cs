/*
 * Imports a SkyCiv structure bundle into Revit. The zip is unpacked and its JSON is parsed into a
 * dynamic structure object. The target document is either a new one opened from a template and
 * saved under the bundle folder's name, or the bundled .rvt, moved to that name and cleared of
 * analytical elements and family instances. The unit settings in the JSON pick the conversion
 * factors, which are stored in fields along with the first level, the Revit application objects
 * and the column member list. Levels, sections, member numbers, plates, point loads and line loads
 * are then built in that order, and the document is saved in place.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Drawing;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Runtime.CompilerServices;
using Autodesk.Revit.ApplicationServices;
using Autodesk.Revit.DB;
using Autodesk.Revit.DB.Structure;
using Autodesk.Revit.UI;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using NorteTec.Models;
using NorteTec.Util;
using static System.Net.WebRequestMethods;
using DataTable = System.Data.DataTable;
using File = System.IO.File;
using Level = Autodesk.Revit.DB.Level;
using Path = System.IO.Path;
using Process = System.Diagnostics.Process;

namespace NorteTec.Services
{
    public partial class SkyCivToRevitService
    {
        /// <summary>
        /// The method returns false only when the JSON does not parse into a structure object. A
        /// missing document throws, and nothing here catches errors from the handlers, so those
        /// propagate to the caller. The conversion factors must be set before any handler runs,
        /// because CreateLevels and the handlers are called after them.
        /// </summary>
        public bool HandleSkyCivObject(string zipfileName, ExternalCommandData commandData)
        {
            Console.WriteLine("SkyCivObjectHandler:: handleSkyCivObject:Entered  ");
            
            // Item1 is the extract path, Item2 the JSON file's and Item3 the bundled Revit file's
            // path in the bundle; the Revit file's may be null or empty.
            var paths = UnzipFiles(zipfileName);

            var extractPath = paths.Item1;
            var jsonFileName = paths.Item2;
            var revitFileName = paths.Item3;
            
            // The JSON and .rvt paths from the bundle are resolved against the folder that
            // contains the extract path, not against the extract path itself.
            var bundleFolder = Path.GetDirectoryName(extractPath);
            // These fields keep the extract path and the Revit application objects for other
            // members of this partial class.
            extractPathInst = extractPath;
            m_revit = commandData.Application;
            revitApp = commandData.Application.Application;

            dynamic skyciv_obj = StructureObject.Parse(bundleFolder + "\\" + jsonFileName);
            if (skyciv_obj == null) return false;
            Console.WriteLine("SkyCivObjectHandler:: handleSkyCivObject:Non null structure object  ");

            var uiapp = commandData.Application;
            var app = uiapp.Application;
            Units units = null;
            String file_Name = bundleFolder + revitFileName;
            var saveOptions = new SaveAsOptions();
            saveOptions.OverwriteExistingFile = true;

            Document doc = null;
            UIDocument uidoc = null;
            // A null or empty Revit file name means no model came with the bundle, so a fresh
            // document is opened from the template.
            if (revitFileName == null || revitFileName == "")
            {
                 // For a bundle folder C:\jobs\frame this gives C:\jobs\frame\frame.rvt, the same
                 // name that the other branch moves the bundled model to.
                 file_Name = Path.GetFullPath(bundleFolder) + "\\" +  Path.GetFileName(bundleFolder) + ".rvt";
                 uidoc = uiapp.OpenAndActivateDocument(ElleTro.RevitApp.REVIT_FILE_TEMPLATE);
                 doc = uidoc.Document;
                 //Create variable transaction for setting the units
                 Transaction trans = new Transaction(doc, "Setting Units");
                
                // Only section_length decides the system: "mm" selects the metric factors, and any
                // other value selects the imperial ones.
                if (skyciv_obj.settings.units["section_length"] == "mm")
                {
                    units = new Units(UnitSystem.Metric);
                    skyciv_unit_system = "METRIC";
                    revit_unit_system = "IMPERIAL";
                }
                else
                {
                    units = new Units(UnitSystem.Imperial);
                    skyciv_unit_system = "IMPERIAL";
                    revit_unit_system = "IMPERIAL";
                }
                Console.WriteLine("SkyCivObjectHandler:: handleSkyCivObject:Non null doc object  ");
                // SaveAs gives the template-based document its own path, so the doc.Save at the
                // end writes there and not to the template.
                doc.SaveAs(file_Name,saveOptions);

                if (skyciv_unit_system == "METRIC")
                {
                    unit_system = "METRIC";
                    // The document units are set to imperial in both branches; only the conversion
                    // factors differ between them.
                    units = new Units(UnitSystem.Imperial);
                    trans = new Transaction(doc, "Setting Units");
                    trans.Start();
                    doc.SetUnits(units);
                    trans.Commit();
                    level_conversion_factor = BaseUtil.GetConversionUnit(UnitsEnum.METERS,"to");
                    section_length_conv_factor = BaseUtil.GetConversionUnit(UnitsEnum.MILLIMETERS,"to");

                    // length may be "mm" or "m"; any other value leaves length_conv_factor at
                    // whatever it held before this call.
                    if (skyciv_obj.settings.units["length"] == "mm")
                    {
                        length_conv_factor = BaseUtil.GetConversionUnit(UnitsEnum.MILLIMETERS,"to");
                    }
                    else
                    {
                        if (skyciv_obj.settings.units["length"] == "m")
                        {
                            length_conv_factor =  BaseUtil.GetConversionUnit(UnitsEnum.METERS,"to");                         
                        }
                    }

                    // In the metric case the force and load factors are fixed numbers rather than
                    // BaseUtil lookups.
                    force_conv_factor = 3280.83;
                    line_load_conv_factor = 999.997;
                    area_load_conv_factor = 304.7990612;
                }
                else
                {
                    unit_system = "IMPERIAL";
                    trans = new Transaction(doc, "Setting Units");
                    trans.Start();
                    units = new Units(UnitSystem.Imperial);
                    doc.SetUnits(units);
                    trans.Commit();
                    length_conv_factor =  BaseUtil.GetConversionUnit(UnitsEnum.FEET,"to");
                    level_conversion_factor = BaseUtil.GetConversionUnit(UnitsEnum.FEET,"to");
                    section_length_conv_factor =  BaseUtil.GetConversionUnit(UnitsEnum.INCHES,"to");
                    force_conv_factor =  BaseUtil.GetConversionUnit(UnitsEnum.KIPS,"to");
                    line_load_conv_factor =  BaseUtil.GetConversionUnit(UnitsEnum.KIPPERFEET,"to");
                    area_load_conv_factor = BaseUtil.GetConversionUnit("KipsPerSquareFoot","to");
                }
                // The first Level the collector returns becomes SkyCivlevel, which is later passed
                // to handleMemberNumbers; it is null when the document has no level.
                SkyCivlevel = new FilteredElementCollector(doc).OfClass(typeof(Level)).FirstElement() as Level;
            }
            else
            {
                // The bundled .rvt is moved to <folder>\<folder name>.rvt, so later saves always
                // write to the same name in both branches. A file that an earlier merge left there
                // is replaced; a bundled .rvt already of that name stays where it is.
                file_Name = Path.GetFullPath(bundleFolder) + "\\" + revitFileName;
               string  newLocFileName =  Path.GetFullPath(bundleFolder) + "\\" + Path.GetFileName(bundleFolder) + ".rvt";
               if (file_Name != newLocFileName)
               {
                   File.Copy(file_Name,newLocFileName,true);
                   File.Delete(file_Name);
               }
               file_Name = newLocFileName;
               uidoc = uiapp.OpenAndActivateDocument(file_Name);
               doc = uidoc.Document;
               SkyCivlevel = new FilteredElementCollector(doc).OfClass(typeof(Level)).FirstElement() as Level;

               Transaction trns = new Transaction(doc,"Deleting all elements");
               
               // Analytical elements and every family instance are gathered for deletion, so the
               // incoming structure replaces the previous model instead of adding to it.
               var allStruElements = from e in (new FilteredElementCollector(doc).OfClass(typeof(AnalyticalElement)))
                    select e as AnalyticalElement;

               var allBeams = new FilteredElementCollector(doc).OfClass(typeof(FamilyInstance));
               var allLevels = new FilteredElementCollector(doc).OfClass(typeof(Autodesk.Revit.DB.Level));
               trns.Start();
               List<ElementId> familyDelId = new List<ElementId>();
               
               foreach (Autodesk.Revit.DB.Element e in allStruElements)
               {
                   try
                   {
                       familyDelId.Add(e.Id);

                   }
                   catch (Exception exc)
                   {
                       System.Diagnostics.Debug.Print("Could not be deleted"+ e.Name+"<"+e.Id);
                       continue;
                   }
                   
               }
               
               foreach (FamilyInstance fam in allBeams)
               {
                   if (fam.Category.BuiltInCategory == BuiltInCategory.OST_Levels) continue;
                   familyDelId.Add(fam.Id);
               }
               for (int i = 0; i < familyDelId.Count; i++)
               {
                   // Deleting one element can also remove the elements that depend on it, so ids
                   // whose element is already gone are skipped rather than passed to Delete.
                   if (doc.GetElement(familyDelId[i]) == null) continue;
                   doc.Delete(familyDelId[i]);
               }

               trns.Commit();

               // The factors match the new-document branch, but the opened document's units are
               // left unchanged here.
               if (skyciv_obj.settings.units["section_length"] == "mm")
               {
                   skyciv_unit_system = "METRIC";
                   if (skyciv_obj.settings.units["length"] == "mm")
                   {
                       length_conv_factor =  BaseUtil.GetConversionUnit(UnitsEnum.MILLIMETERS,"to");
                   }
                   else
                   {
                       if (skyciv_obj.settings.units["length"] == "m")
                       {
                           length_conv_factor =  BaseUtil.GetConversionUnit(UnitsEnum.METERS,"to");
                       }
                   }
                   section_length_conv_factor = BaseUtil.GetConversionUnit(UnitsEnum.MILLIMETERS,"to");
                   level_conversion_factor = BaseUtil.GetConversionUnit(UnitsEnum.METERS,"to");
                   force_conv_factor = 3280.83;
                   line_load_conv_factor = 999.997;
                   area_load_conv_factor = 304.7990612;
               }
               else
               {
                   skyciv_unit_system = "IMPERIAL";
                   length_conv_factor =  BaseUtil.GetConversionUnit(UnitsEnum.FEET,"to");
                   level_conversion_factor = BaseUtil.GetConversionUnit(UnitsEnum.FEET,"to");
                   section_length_conv_factor = BaseUtil.GetConversionUnit(UnitsEnum.INCHES,"to");
                   force_conv_factor = BaseUtil.GetConversionUnit(UnitsEnum.KIPS,"to");
                   line_load_conv_factor = BaseUtil.GetConversionUnit(UnitsEnum.KIPPERFEET,"to");
                   area_load_conv_factor = BaseUtil.GetConversionUnit("KipsPerSquareFoot","to");
               }

            }

            // After either branch, unit_system equals the SkyCiv system.
            unit_system = skyciv_unit_system;
            if (doc == null) throw new InvalidOperationException("Could not create new document.");

            String settingsFile = "settings.json";
            // The settings file is read and its contents are written to the console.
            var settingsJson = getJson(settingsFile);
            Console.WriteLine("contents of the settings json are :" + settingsJson);
            
            // vertical_axis decides the grouping vector below and is also passed to CreateLevels.
            var orientation = (string)skyciv_obj["settings"]["vertical_axis"].Value;
        
            // The returned map from double keys to level ids is handed to the section, plate and
            // load handlers.
            Dictionary<double, ElementId> allLvlDict = LevelUtil.CreateLevels(doc, skyciv_obj, level_conversion_factor, orientation, out allLevels);

            Console.WriteLine("SkyCivObjectHandler:: handleSkyCivObject:Before Handle Sections  ");
            // A JSON wrapper is built around the structure for GroupingUtil.GroupByVector, which
            // returns the members parallel to the vector: 0,0,1 when vertical_axis is "Z",
            // otherwise 0,1,0.
            var unfilteredDataString = "{\r\n                structure: " + skyciv_obj + ",unfiltered_ids: null,";
            unfilteredDataString += orientation == "Z" ? "vector:[ 0, 0, 1 ]" : "vector:[0,1,0]";
            unfilteredDataString += " }";
            // The text is built from the structure object's string form. Its property names are
            // unquoted, which relies on Newtonsoft's lenient parsing.
            JObject unfilteredData = Newtonsoft.Json.Linq.JObject.Parse(unfilteredDataString);
            
            // The result goes into the columnMembers field rather than an argument, and it is set
            // before any of the handlers below run.
            columnMembers = GroupingUtil.GroupByVector(unfilteredData);
            
            Dictionary<int, ElementId> secIds = null;
            // HandleSections fills secIds, which the point and line load handlers take, so
            // sections must be created before loads.
            HandleSections(doc, skyciv_obj, allLvlDict,out secIds);
            Console.WriteLine("SkyCivObjectHandler:: handleSkyCivObject:After Handle Sections  ");

            handleMemberNumbers(doc, skyciv_obj, SkyCivlevel);
        
            Console.WriteLine("SkyCivObjectHandler:: handleSkyCivObject:Before  Handle Plates  ");
            HandlePlates(doc, skyciv_obj, allLvlDict);
            Console.WriteLine("SkyCivObjectHandler:: handleSkyCivObject:After  Handle Plates  ");

            Console.WriteLine("SkyCivObjectHandler:: handleSkyCivObject:Before  Handle Point Loads  ");
            HandlePointLoads(doc, skyciv_obj, allLvlDict, secIds);
            Console.WriteLine("SkyCivObjectHandler:: handleSkyCivObject:After  Handle Point Loads  ");

            Console.WriteLine("SkyCivObjectHandler:: handleSkyCivObject:Before  Handle Line Loads  ");
            HandleLineLoads(doc, skyciv_obj, allLvlDict, secIds);
            Console.WriteLine("SkyCivObjectHandler:: handleSkyCivObject:After  Handle Line Loads  ");

            saveOptions.OverwriteExistingFile = true;
            // Save writes to the path set by SaveAs or, for a bundled model, to the moved file
            // opened above.
            doc.Save();
            
            return true;
        }
    }
}
