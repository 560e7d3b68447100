/*
 * Builds Revit levels and grids from a dynamic structure object and returns them as a map from
 * elevation to level id. CreateLevels first indexes the document's existing levels by elevation,
 * rounded to three decimals. For each story it then either reuses a level at that elevation or
 * creates a new one, each new one in its own transaction together with that story's gridlines. One
 * list of grid names is kept across all stories so that each grid name is created once. When the
 * structure lists no stories, the document's existing levels are returned. GetMatchingLevel picks
 * a level from such a list by its elevation.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Autodesk.Revit.DB;

namespace NorteTec.Util
{
    public class LevelUtil
    {
        public static List<Level> GetLevelInformation(Document document)
        {
            var collector = new FilteredElementCollector(document);
            var levelCollector = collector.OfClass(typeof(Level)).ToElements();

            foreach (var element in levelCollector)
            {
                if (!element.LevelId.Equals(ElementId.InvalidElementId))
                {
                    var level = element.Document.GetElement(element.LevelId) as Level;
                }
            }
            return null;
        }

        /// <summary>
        /// Create Levels and Grids from the structure object.
        /// </summary>
        public static Dictionary<double, ElementId> CreateLevels(Document document, dynamic structure_obj, double unit_factor, string vertical_axis, out List<Level> levels)
        {
            // The out list receives Level objects in story order, and the returned map is keyed by
            // elevation in document units.
            dynamic stories = structure_obj["gridlines_and_elevations"];
            levels = new List<Level>();

            FilteredElementCollector col = new FilteredElementCollector(document).OfClass(typeof(Level));
            Dictionary<double, ElementId> level_dict = new Dictionary<double, ElementId>();

            // Existing levels are indexed by elevation rounded to three decimals; when two levels
            // round to the same value, the first one collected keeps the key.
            foreach (Level level in col)
            {
                if (!level_dict.ContainsKey(Math.Round(level.Elevation, 3)))
                {
                    level_dict.Add(Math.Round(level.Elevation, 3), level.Id);
                }
            }

            Dictionary<double, ElementId> new_level_dict = new Dictionary<double, ElementId>();
            List<string> createdGrids = new List<string>();

            if(stories != null && stories.Count > 0)
            {
                foreach (dynamic story in stories)
                {
                    if(story != null)
                    {
                        dynamic story_name = story["name"].Value;
                        // The story elevation is scaled by unit_factor before any lookup, so a
                        // story at 3.0 with a factor of 10 is looked up as 30.0.
                        double elevation = story["elevation"].Value * unit_factor;

                        // A story whose scaled elevation is already mapped is skipped entirely,
                        // including its gridlines, and adds nothing to the out list.
                        if (!(new_level_dict.ContainsKey(elevation)))
                        {
                            // Matching uses the rounded elevation, so a scaled story at 9.8424
                            // reuses an existing level at 9.8421, since both round to 9.842, while
                            // the returned map keeps 9.8424 as the key.
                            if (level_dict.ContainsKey(Math.Round(elevation, 3)))
                            {
                                ElementId id;
                                level_dict.TryGetValue(Math.Round(elevation, 3), out id);
                                new_level_dict.Add(elevation, id);

                                levels.Add(document.GetElement(id) as Level);
                            }
                            else
                            {
                                Level inserted_level = null;

                                // Each new level opens its own transaction, and that story's
                                // gridlines are created inside the same transaction.
                                using (Transaction t = new Transaction(document, "Create Levels and Grids"))
                                {
                                    t.Start();

                                    try
                                    {
                                        inserted_level = Level.Create(document, elevation);

                                        new_level_dict.Add(elevation, inserted_level.Id);

                                        inserted_level.Name = story_name + "_SC";


                                        // Gridlines are read only for stories that create a new
                                        // level; a story that reuses an existing level creates no
                                        // grids.
                                        foreach (dynamic gridline in story["gridlines"])
                                        {
                                            if(gridline != null)
                                            {
                                                double start_x = 0.0, start_y = 0.0, start_z = 0.0, end_x = 0.0, end_y = 0.0, end_z = 0.0;
                                                // With vertical axis "Y", plan X comes from start_x
                                                // and plan Y from start_z; for example start_x 2 and
                                                // start_z 5 give (2, 5). With any other value the
                                                // two are swapped, giving (5, 2).
                                                if (vertical_axis == "Y")
                                                {
                                                    start_x = (double)gridline["start_x"].Value;
                                                    start_y = (double)gridline["start_z"].Value;
                                                    start_z = 0.0;

                                                    end_x = (double)gridline["end_x"].Value;
                                                    end_y = (double)gridline["end_z"].Value;
                                                    end_z = 0.0;
                                                }
                                                else
                                                {
                                                    start_y = (double)gridline["start_x"].Value;
                                                    start_x = (double)gridline["start_z"].Value;
                                                    start_z = 0.0;

                                                    end_y = (double)gridline["end_x"].Value;
                                                    end_x = (double)gridline["end_z"].Value;
                                                    end_z = 0.0;
                                                }

                                                // Z stays 0 after scaling, so every grid line lies
                                                // in the plane at elevation zero whatever the story
                                                // elevation.
                                                start_x *= unit_factor;
                                                start_y *= unit_factor;
                                                start_z *= unit_factor;
                                                end_x *= unit_factor;
                                                end_y *= unit_factor;
                                                end_z *= unit_factor;

                                                XYZ start = new XYZ(start_x, start_y, start_z);
                                                XYZ end = new XYZ(end_x, end_y, end_z);

                                                Line line = Line.CreateBound(start, end);

                                                string grid_id = gridline["grid_id"].Value + "_SC";

                                                // createdGrids spans all stories of this call, so a
                                                // grid_id seen on an earlier story is skipped on
                                                // later ones even if its coordinates differ.
                                                if (!(createdGrids.Contains(grid_id)))
                                                {

                                                    Grid grid_to_create = Grid.Create(document, line);
                                                    grid_to_create.Name = grid_id;

                                                    createdGrids.Add(grid_id);

                                                    Parameter scopeBoxParam = grid_to_create.get_Parameter(BuiltInParameter.DATUM_VOLUME_OF_INTEREST);
                                                    if (scopeBoxParam != null)
                                                    {
                                                        scopeBoxParam.Set(inserted_level.Id);
                                                    }
                                                }
                                            }                                       
                                        }
                                    }
                                    catch (Exception e)
                                    {
                                        // On failure the stack trace is written to the console,
                                        // the transaction is rolled back, and a generic
                                        // ApplicationException is thrown without the original as
                                        // its inner exception.
                                        Console.WriteLine(e.StackTrace);
                                        t.RollBack();

                                        throw new ApplicationException("Problem in Creating Levels and/or Grid.");
                                    }
                                    finally
                                    {
                                        if (t.HasStarted())
                                            t.Commit();
                                    }
                                }
                                // The new level is added to the out list only after its
                                // transaction block has ended.
                                levels.Add(inserted_level);
                            }
                        }
                    }
                }
            }
            else
            {
                // With no stories, every existing level is returned, keyed by its rounded
                // elevation and deduplicated the same way as above.
                foreach (Level level in col)
                {
                    if (!new_level_dict.ContainsKey(Math.Round(level.Elevation, 3)))
                    {
                        new_level_dict.Add(Math.Round(level.Elevation, 3), level.Id);
                        levels.Add(level);
                    }
                }
            }
            
            // Keys are unrounded scaled elevations on the story path and rounded elevations on the
            // fallback path.
            return new_level_dict;
        }
        /// <summary>
        /// Calculate matching Level based on level
        /// </summary>
        public static Level GetMatchingLevel(List<Level> allLevels,
        Dictionary<double, ElementId> elementLevelDict,
        double baseLevelCoord)
        {
            // Returns the first level whose Elevation equals baseLevelCoord exactly, with no
            // rounding, or null if no level matches.
            Level minLevel = null;
            Level matchingLevel = null;
            foreach (Level level in allLevels)
            {
                if (level != null)
                {
                  minLevel = allLevels.Find(x => x.Elevation == baseLevelCoord);
                  if (minLevel != null)
                    {
                    matchingLevel = minLevel;
                    }                  
                }
            }

            return matchingLevel;
        }
    }
}
