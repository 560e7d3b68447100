/*
 * Imports the members of a parsed structural model (JSON read through dynamic and Json.NET tokens)
 * into a Revit document as analytical members paired with physical beam or column family
 * instances. For each member it resolves the section and material, creates or reuses a Revit
 * material and a section family, places an instance on levels matched to node heights, and links
 * the analytical and physical elements. Materials and families are cached per call, and each
 * member's family work runs in its own transaction so a failure there is rolled back alone.
 * Created instance ids, keyed by member id, go out through member_ids and feed HandleSupports and
 * then HandleCutLength.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Windows.Forms;

using Autodesk.Revit.DB;
using Autodesk.Revit.UI;
using Autodesk.Revit.DB.Structure;
using Autodesk.Revit.DB.Structure.StructuralSections;
using Application = Autodesk.Revit.ApplicationServices.Application;
using Document = Autodesk.Revit.DB.Document;
using FileStream = System.IO.FileStream;
using Line = Autodesk.Revit.DB.Line;

using Autodesk.Revit.Attributes;
using CreateRevitFamilies.Models;
using System.Runtime.CompilerServices;
using System.Collections;
using static System.Net.Mime.MediaTypeNames;
using NorteTec.Models;
using NorteTec.Util;


using Newtonsoft.Json;
using Newtonsoft.Json.Linq;


namespace NorteTec.Services
{
    public partial class SkyCivToRevitService
    {
         /// <summary>
         /// Fills member_ids with member id to instance id pairs, then calls HandleSupports and
         /// HandleCutLength. Exceptions are written to the console and not rethrown, so a caller
         /// gets whatever pairs were added before a failure.
         /// </summary>
         public static void HandleSections(Document doc, dynamic structure_obj, Dictionary<double, Autodesk.Revit.DB.ElementId> elementLevelDict,  out Dictionary<int, Autodesk.Revit.DB.ElementId> member_ids)
         {
            // Keyed by material name and kept only for this call, so members whose materials share
            // a name all get the Revit material created for the first of them.
            Dictionary<string, Material> revit_material_cache = new Dictionary<string, Material>();


            IEnumerable<dynamic> allSections =  structure_obj["sections"];
            // Pairs each section token with its position and drops null entries; matching below
            // uses only the section's property name.
            var sections = allSections.Select((section, idx) => new { section, idx })
                       .Where(section => section != null && section.section != null).ToList();

            // "Y" makes Y the height axis for node conversion and level matching; any other value
            // makes Z the height axis.
            string vertical_axis = structure_obj["settings"]["vertical_axis"];


            member_ids = new Dictionary<int, Autodesk.Revit.DB.ElementId>();
            // Keyed by the full .rfa path built from the document folder and family name, so each
            // section and role pair goes through MakeFamily once per call.
            Dictionary<string, Family> famaliesCache = new Dictionary<string, Family>();

            try
            {
                var local_columns = new Dictionary<int, Autodesk.Revit.DB.ElementId>();
                // Exceptions raised outside a member's family transaction (a bad node key, a
                // non-numeric member id, equal start and end points) end the whole member loop,
                // yet supports and cut length still run below.
                try
                {
                    // Declared outside the loop but set again for every member before use.
                    StructuralType structuralType = StructuralType.Beam;
                    var nodes = structure_obj["nodes"];
                    if (structure_obj["members"] != null)
                    {
                        foreach (var item in structure_obj["members"])
                        {
                            if (item == null)
                            {   
                                continue;
                            }
                            // Each member arrives as a property whose name is the member id and
                            // whose first child holds its fields.
                            var member = item.First;
                            if (member["section_id"] == null)
                            {
                                System.Console.WriteLine("SkyCivObjectHandler:handleSections:section id is null ");
                                continue;
                            }

                            // Compares section property names with the member's section_id as
                            // text, so a section_id of 3 matches the section keyed "3".
                            var matchingSections = sections.Where(sec => ((JProperty)sec.section).Name == member["section_id"].Value.ToString()).ToList();

                            // Node keys are the string forms of node_A and node_B. The start node
                            // startPoint is also the insertion point for columns. If both nodes give the
                            // same point, Line.CreateBound throws.
                            XYZ startPoint = SeldeZaNodeHandler.ConvertNode(nodes[System.Convert.ToString(member["node_A"].Value)], vertical_axis);

                            XYZ endPoint = SeldeZaNodeHandler.ConvertNode(nodes[System.Convert.ToString(member["node_B"].Value)], vertical_axis);

                            // The same bound line later becomes both the analytical member and the
                            // placement curve of a beam.
                            Line geomline = Line.CreateBound(startPoint, endPoint);
                            var distinctSections = matchingSections.Distinct();
                            // A member is handled only when exactly one section matches; a member
                            // whose section_id matches no section is skipped with no message.
                            if (distinctSections.Count() == 1)
                            {   
                                // Created hte line, now slot in section
                                JToken memberSection = ((JProperty)distinctSections.SingleOrDefault().section).First;

                                // Member ids come from the property names, so "12" gives 12; this
                                // id keys member_ids and local_columns.
                                int memberId = int.Parse(item.Name);
                                String sk_roleType = BaseUtil.GetStructuralRole(memberId, columnMembers);

                                // The section names its material by numeric id, matched below
                                // against each material's property name parsed as an int.
                                int materialId = int.Parse(memberSection["material_id"].ToString()); // material id

                                IEnumerable<dynamic> allMaterials = structure_obj["materials"];
                                var materials = allMaterials.Select((matIter, idx) => new { matIter, idx });
                                dynamic selected_material = null;
                                // Stops at the first material whose key equals materialId;
                                // selected_material stays null if none does.
                                foreach (var material in materials)
                                {
                                    if (material == null) continue;
                                    if (int.Parse(material.matIter.Name) == materialId)
                                    {
                                        selected_material = material.matIter.Value;
                                        break;
                                    }
                                }

                                string mat_name = selected_material["name"].Value;
                                Material mat_final = null;

                                // The material and the analytical member change the document, so
                                // they get their own transaction.
                                Transaction t0 = new Transaction(doc, "Creating Material and Analytical Member");
                                t0.Start();

                                // A cache hit reuses the Revit material; a miss creates a steel
                                // material from the JSON and stores it under its name.
                                if (revit_material_cache.ContainsKey(mat_name))
                                {
                                    revit_material_cache.TryGetValue(mat_name, out mat_final);
                                }
                                else
                                {
                                    mat_final = MaterialUtil.CreateSteelMaterial(doc, selected_material);
                                    revit_material_cache.Add(mat_name,mat_final);
                                }

                                
                                // Built from the member's fields before the transaction closes and
                                // applied to the physical instance later by
                                // OffsetUtil.ApplyOffsets.
                                MemberOffsets memberOffsets = new NorteTec.Models.MemberOffsets(member);
                                AnalyticalMember analyticaMember = AnalyticalMember.Create(doc, geomline);
                                // A role of exactly "beam" gives an analytical beam; every other
                                // role gives an analytical column.
                                analyticaMember.StructuralRole = (sk_roleType.Equals("beam")) ? AnalyticalStructuralRole.StructuralRoleBeam : AnalyticalStructuralRole.StructuralRoleColumn;
                                analyticaMember.AnalyzeAs = AnalyzeAs.Lateral;
                                analyticaMember.Category.Material = mat_final;
                                t0.Commit();


                                double dist = 0.0;
                                double point1 = 0.0;

                                double point2 = 0.0;


                                Level sketchLevel = null;
                                Level wLevel = null;


                                // As with the analytical role, any role other than "beam" takes
                                // the column branch here.
                                if (sk_roleType.Equals("beam"))
                                {
                                    structuralType = StructuralType.Beam;

                                    // A beam gets only a reference level, found from the height of
                                    // node B, the end node.
                                    if (vertical_axis == "Y")
                                    {
                                        point2 = endPoint.Y;
                                    }
                                    else
                                    {
                                        point2 = endPoint.Z;
                                    }


                                    wLevel = LevelUtil.GetMatchingLevel(allLevels, elementLevelDict, point2);
                                }
                                else
                                {
                                    structuralType = StructuralType.Column;

                                    // For a column, the start node's height picks the base level
                                    // and the end node's height the top level, for example heights
                                    // 0 and 3 give the levels matched at 0 and 3.
                                    if (vertical_axis == "Y")
                                    {
                                        point1 = startPoint.Y;
                                        point2 = endPoint.Y;
                                    }
                                    else
                                    {
                                        point1 = startPoint.Z;
                                        point2 = endPoint.Z;
                                    }
                                    dist = NodeUtil.GetDist2points(startPoint, endPoint);

                                    // With an empty level dictionary both levels are left null and
                                    // settled by the fallbacks below.
                                    if (elementLevelDict.Count > 0)
                                    {

                                        wLevel = LevelUtil.GetMatchingLevel(allLevels, elementLevelDict, point2);
                                        sketchLevel = LevelUtil.GetMatchingLevel(allLevels, elementLevelDict, point1);
                                    }
                                }
                                // A beam never sets sketchLevel, and a column does not when no
                                // levels are known. Both fall back to the first Level in the
                                // document, which can still be null in a document with no levels.
                                // wLevel, unset when no known level lies at node B's height, falls
                                // back to sketchLevel.
                                if (sketchLevel == null)
                                {
                                    var collection = new FilteredElementCollector(doc).OfClass(typeof(Level));
                                    sketchLevel = collection.FirstElement() as Level;
                                }
                                if (wLevel == null)
                                {
                                    wLevel = sketchLevel;
                                }


                                Document offsetDoc = null;
                                // Carries the document, application, structural type, unit system,
                                // section token and family name into
                                // SectionToFamilyUtil.MakeFamily.
                                FamilyCreationModel familyCreationModel = new FamilyCreationModel();

                                
                                familyCreationModel.RevitDoc = doc;
                                familyCreationModel.RevitApp = revitApp;
                                // Compared without regard to case, so only a role of "column"
                                // gives a column family; any other role builds a beam family.
                                if (sk_roleType.ToLower() == "Column".ToLower())
                                {
                                    familyCreationModel.StructuralType = StructuralType.Column;
                                }
                                else
                                {
                                    familyCreationModel.StructuralType = StructuralType.Beam;
                                } 

                                Units myunits = null;
                                // A section_length unit of "mm" selects metric; any other value,
                                // including a missing one, selects imperial, and
                                // skyciv_unit_system is later passed to CreateStructuralSection.
                                if (structure_obj.settings.units["section_length"] == "mm")
                                {
                                    myunits = new Units(UnitSystem.Metric);
                                    skyciv_unit_system = "METRIC";
                                    familyCreationModel.UnitSystem = "metric";

                                }
                                else
                                {
                                    myunits = new Units(UnitSystem.Imperial);
                                    skyciv_unit_system = "IMPERIAL";
                                    familyCreationModel.UnitSystem = "imperial";
                                }

                                familyCreationModel.Section = memberSection;
                                revit_unit_system = "IMPERIAL";


                                // do logic to create family

                                familyCreationModel.FamilyName = memberSection["name"]?.ToString() + "_" + (familyCreationModel.StructuralType).ToString();

                                 Transaction t1 = null;
                                // Transaction instansiating members

                                try
                                {
                                    t1 = new Transaction(doc, "Processing Family");
                                    t1.Start();

                                    // The family file path sits next to the project file, for
                                    // example the W8x10_Column family in the folder of the open
                                    // project gives that folder plus "\W8x10_Column.rfa".
                                    string fi_unique_name = System.IO.Path.GetDirectoryName(familyCreationModel.RevitDoc.PathName) + "\\" + familyCreationModel.FamilyName + ".rfa";

                                    String familyFilePath;
                                    Family fam;
                                    // Stop multiple families being created from multiple objects
                                    if (!famaliesCache.ContainsKey(fi_unique_name))
                                    {
                                        var createFamilyResult = SectionToFamilyUtil.MakeFamily(familyCreationModel);
                                        familyFilePath = createFamilyResult.familyFilePath;
                                        fam = createFamilyResult.fam;
                                        // add to cache
                                        famaliesCache.Add(fi_unique_name, fam);
                                    } else
                                    {
                                        famaliesCache.TryGetValue(fi_unique_name, out fam);
                                    }

                                   

                                    String familyName = familyCreationModel.FamilyName;

                                    FamilySymbol fs = null;
                                    


                                    // The family is looked up by name in the document rather than
                                    // taken from the cache, so the symbol below comes from
                                    // whichever family carries that name.
                                    Family fam_exists = FindElementByName(doc, typeof(Family), @"" + familyName + "") as Family;
                                    if (fam_exists != null)
                                    {
                                        // Stops at the first symbol whose category name contains
                                        // the role, for example "column" matches a category named
                                        // "Structural Columns"; if none matches, fs is left as the
                                        // last symbol checked.
                                        foreach (ElementId id in fam_exists.GetFamilySymbolIds())
                                        {
                                            fs = (FamilySymbol)doc.GetElement(id);
                                            if (fs == null) { continue; }
                                            if (fs.Category == null) continue;
                                            var nameCat = fs.Category.Name;

                                            if (nameCat.ToLower().Contains(sk_roleType.ToLower()))
                                            {
                                                break;
                                            }
                                        }
                                    }

                                    // Revit requires a symbol to be active before an instance of
                                    // it can be placed.
                                    if (fs != null && !fs.IsActive) fs.Activate();

                                    string fsn = familyName;


                                    var sectionUtils = new SectionUtil();
                                    // Built from the section token and unit system, then set on
                                    // the placed instance's symbol further down.
                                    StructuralSection creationSS_analysis = sectionUtils.CreateStructuralSection(memberSection, skyciv_unit_system);
                                    FamilyInstance fi = null;


                                    if (structuralType == StructuralType.Column)
                                    {
                                        // Columns are placed as a point at node A on the top
                                        // level, and the base and top level parameters are then
                                        // set to the matched levels.
                                        fi = doc.Create.NewFamilyInstance(startPoint, fs, wLevel, structuralType);
                                        fi.Category.Material = mat_final;

                                        var locationLevel = fi.get_Parameter(BuiltInParameter.FAMILY_LEVEL_PARAM);
                                        if (locationLevel != null)
                                        {
                                            locationLevel.Set(sketchLevel.Id);
                                        }

                                        var topLevel = fi.get_Parameter(BuiltInParameter.FAMILY_TOP_LEVEL_PARAM);
                                        if (topLevel != null)
                                        {
                                            topLevel.Set(wLevel.Id);
                                        }


                                        // only do the offsets
                                        OffsetUtil.ApplyOffsets(offsetDoc, structure_obj["settings"], section_length_conv_factor,
                                            fi, memberSection, structuralType, memberOffsets);
                                    }


                                    if (structuralType == StructuralType.Beam)
                                    {


                                        // Beams follow the member line and take the matched level
                                        // as their reference.
                                        fi = doc.Create.NewFamilyInstance(geomline, fs, wLevel, structuralType);
                                    
                                        fi.Category.Material = mat_final;
                                        // Set only when the beam's family exposes this parameter.
                                        var levelMovement = fi.get_Parameter(
                                           BuiltInParameter.FAMILY_TOP_LEVEL_PARAM);
                                        if (levelMovement != null)
                                        {
                                            
                                            ElementId id = wLevel.Id;
                                            levelMovement.Set(id);
                                        }
                                    }

                                    fi.Category.Material = mat_final;
                                  

                                    if (fi == null)
                                    {

                                        Console.WriteLine("SkyCivObjectHandler:: handleSections:fi is null " + fs.FamilyName);

                                    } else
                                    {
                                        // Set on the symbol, so every instance sharing that type
                                        // gets this section.
                                        fi.Symbol.SetStructuralSection(creationSS_analysis);
                                        fi.get_Parameter(BuiltInParameter.STRUCTURAL_MATERIAL_PARAM).Set(mat_final.Id);

                                        // Offsets are applied on the live document once the
                                        // instance has its section and material.
                                        OffsetUtil.ApplyOffsets(doc, structure_obj["settings"], section_length_conv_factor,
                                            fi, memberSection, structuralType, memberOffsets);

                                        // The member's rotation angle is handed to MemberUtil with
                                        // the structural type, since rotation is set differently
                                        // for beams and columns.
                                        double rotate_angle = member["rotation_angle"].Value;


                                        MemberUtil.SetRevitAngleRotation(fi, structuralType, rotate_angle);

                                        // Both the type and the instance are renamed to the family
                                        // name built above.
                                        fi.Symbol.Name = fsn;
                                        fi.Name = fsn;

                                        AnalyticalToPhysicalAssociationManager associationManager =
                                        AnalyticalToPhysicalAssociationManager.GetAnalyticalToPhysicalAssociationManager(doc);

                                        // Links the analytical member made in the earlier
                                        // transaction to this physical instance.
                                        associationManager.AddAssociation(analyticaMember.Id, fi.Id);

                                        // Both dictionaries get the same pair, so local_columns
                                        // holds beams as well as columns; a repeated member id
                                        // would throw here and roll back this member.
                                        member_ids.Add(memberId, fi.Id);
                                        local_columns.Add(memberId, fi.Id);
                                    }

                                }

                                catch (Exception et)
                                {
                                    Console.WriteLine("Errored out");
                                    Console.WriteLine(et);
                                    // A failed member is rolled back on its own, so the other
                                    // members still import. After a rollback HasStarted stays true,
                                    // so the finally block commits only a transaction still open.
                                    if (t1.HasStarted()) t1.RollBack();

                                }
                                finally
                                {
                                    // Commits a member whose steps all succeeded; a rolled back
                                    // transaction is no longer Started, so it is not committed.
                                    if (t1.GetStatus() == TransactionStatus.Started) t1.Commit();
                                }
                            }
                        }
                    }
                }
                catch (Exception e)
                {
                    // Reached when an error escapes the per-member handling; members already
                    // placed stay in member_ids and the supports and cut length steps still run.
                    System.Console.WriteLine("SkyCivObjectHandler::handleSections:Exception in the member loop");
                    System.Console.WriteLine(e);
                }
                System.Console.WriteLine("SkyCivObjectHandler:: handleSkyCivObject: in handleSections : Calling HandleSupports ");
                // Supports are created from the member to instance pairs gathered above.
                SkyCivToRevitService.HandleSupports(doc, structure_obj, member_ids);
                System.Console.WriteLine("SkyCivObjectHandler:: handleSkyCivObject: in handleSections : after  HandleSupports ");
                // Cut length is processed for every placed instance recorded in local_columns.
                SkyCivToRevitService.HandleCutLength(doc, local_columns);
                System.Console.WriteLine("SkyCivObjectHandler:: handleSkyCivObject: in handleSections : after  handleCutLength ");

            }
            catch (Exception e)
            {
                // Catches failures from HandleSupports, HandleCutLength or the setup before the
                // loop, logging the message and stack trace without rethrowing.
                System.Console.WriteLine("SkyCivObjectHandler::handleSections:Exception");
                System.Console.WriteLine(e.Message);
                System.Console.WriteLine(e.StackTrace);

            }
        }
    }
}
