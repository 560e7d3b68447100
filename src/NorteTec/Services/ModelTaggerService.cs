/*
 * Places and removes Revit annotations for an analytical model read from a JSON object: text notes
 * at nodes and at member points, and DirectShape faces for plates. The JSON overload of TagPoints
 * reads the selected display names from the static VisibilitySettings list. It then rebuilds the
 * plate shapes with MeshPlates or UnMeshPlates, and adds or deletes node and member labels through
 * the dictionary overloads of TagPoints and UnTagPoints. Plate shapes are tracked in the static
 * MeshElementIdList, which each rebuild empties after deleting the listed elements, so the list
 * and the document change together. TagMembers writes design-ratio labels on note types it names
 * and copies, and both UnTagMembers overloads find those labels again by type-name prefix.
 */
#region Namespaces

using System;
using System.Collections.Generic;
using System.Linq;
using System.Drawing;
using Autodesk.Revit.UI;
using Autodesk.Revit.DB;
using NorteTec.Util;
using System.Diagnostics;

#endregion Namespaces

namespace NorteTec.Services
{
    public class ModelTaggerService
    {
        public ElementId meshElementId { get; set; }

        public ElementId unmeshElementId { get; set; }

        /// <summary>
        /// Runs one full refresh for a model: plate shapes first, then node labels, then member
        /// labels, and finally a redraw of the active view. The returned text comes only from the
        /// member step, because it overwrites the node step's message; both steps return "Success".
        /// </summary>
        public string TagPoints(Document doc, UIDocument uiDoc, Newtonsoft.Json.Linq.JObject inputJsonModelObj)
        {
            // Only "Meshed Plates", "Nodes" and "Members" are looked up here; when a name is
            // absent from the list, the matching items are removed rather than drawn.
            List<string> selectedFilters = ElleTro.Models.VisibilitySettings.VisibilityList;

            Dictionary<string, XYZ> modifiedPointDict = NodeUtil.GetModifiedNodes(inputJsonModelObj);

            var memberCoordinateDict = NodeUtil.GetMemberCenterCoordMapping(inputJsonModelObj);

            // Parent plate nodes are looked up with the modified points, so those must be read
            // first.
            Dictionary<string, XYZ> parentPlateDict = PlateDisplayUtil.GetParentPlateNodes(inputJsonModelObj, modifiedPointDict);

            Dictionary<string, List<XYZ>> meshedPlateDict = PlateDisplayUtil.GetMeshedPlates(inputJsonModelObj,
               modifiedPointDict, null);

            // Meshing wins only when at least one meshed plate exists and the filter asks for it.
            // Otherwise, when parent plates exist, the meshed shapes are swapped back for a parent
            // face. With no parent plates and meshing off, the plate shapes are left as they are.
            if (meshedPlateDict.Count != 0 && selectedFilters.Contains("Meshed Plates"))
            {
                MeshPlates(doc, meshedPlateDict, new ElementId(BuiltInCategory.OST_Materials));
            }
            else if(parentPlateDict.Count > 0 ) 
            {
                UnMeshPlates(doc, meshedPlateDict, parentPlateDict, new ElementId(BuiltInCategory.OST_Materials));
            }

            List<string> meshedPlateNodes = PlateDisplayUtil.GetMeshedPlateNodes(inputJsonModelObj, modifiedPointDict);

            // Parent plate points join the node labels, but an existing key keeps its modified
            // point, so no name is labelled twice.
            foreach (var item in parentPlateDict)
            {
                if (!modifiedPointDict.ContainsKey(item.Key))
                {
                    modifiedPointDict.Add(item.Key,item.Value);
                }
            }

            // Both label colours are pure blue; with the packing below, (0, 0, 255) gives 255 <<
            // 16 = 16711680.
            int colorCode =  GetRevitTextColorFromSystemColor(System.Drawing.Color.FromArgb(0, 0, 255)); 

            string strMessage = null;
            
            if (selectedFilters.Contains("Nodes"))
            {
                strMessage = TagPoints(doc, uiDoc, modifiedPointDict, colorCode);
            }
            else 
            {
                strMessage = UnTagPoints(doc, uiDoc, modifiedPointDict, colorCode);
            }

            int memberColorCode = GetRevitTextColorFromSystemColor(System.Drawing.Color.FromArgb(0, 0, 255));

            // Member labels sit at each member's centre point from the model, and their text is
            // the member key, as in the node step.
            if (selectedFilters.Contains("Members"))
            {
                strMessage = TagPoints(doc, uiDoc, memberCoordinateDict, memberColorCode);
            }
            else
            {
                strMessage = UnTagPoints(doc, uiDoc, memberCoordinateDict, memberColorCode);
            }
           
            // Redraws once, after every transaction has committed, so that added and removed notes
            // show.
            uiDoc.RefreshActiveView();

            return strMessage;
        }

        /// <summary>
        /// Packs the channels with red in the lowest byte and blue in the highest. Example: (0,
        /// 128, 255) gives 128 * 256 + 255 * 65536 = 32768 + 16711680 = 16744448.
        /// System.Drawing.Color channels are 0 to 255, so no channel spills into the next byte.
        /// </summary>
        public static int ToColorParameterValue(int red, int green, int blue)
        {
            return (red + (green << 8) + (blue << 16));
        }

        public static int GetRevitTextColorFromSystemColor(System.Drawing.Color color)
        {
            return ToColorParameterValue(color.R, color.G, color.B);
        }

        /// <summary>
        /// Builds one DirectShape holding every meshed plate as a separate face, in place of the
        /// shapes recorded before. Entries with fewer than three points cannot form a face and are
        /// skipped.
        /// </summary>
        private void MeshPlates(Document doc, Dictionary<string, List<XYZ>> meshedPlateDict, 
                ElementId materialId)
        {
            // The geometry is built outside the transaction; only the element work below changes
            // the document.
            TessellatedShapeBuilder builder = new TessellatedShapeBuilder();
            builder.OpenConnectedFaceSet(true);

            foreach (var nodeLst in meshedPlateDict)
            {
                // A face needs at least three vertices, so shorter entries are dropped while the
                // rest still go into the one shape.
                if (nodeLst.Value.Count < 3) continue;
                TessellatedFace face = new TessellatedFace(nodeLst.Value, materialId);
                builder.AddFace(face);
            }

            builder.CloseConnectedFaceSet();
            builder.Build();
            var result = builder.GetBuildResult();

            using (Transaction transaction = new Transaction(doc, "Create tessellated direct shape"))
            {
                transaction.Start();
                // Ids whose elements are already gone return null from GetElement and are skipped
                // before Delete.
                foreach (var item in ElleTro.Models.VisibilitySettings.MeshElementIdList.Where(id => doc.GetElement(id) != null))
                {
                    doc.Delete(item);
                }
                // The list is emptied before the new id is added, so afterwards it holds exactly
                // the one shape created here.
                ElleTro.Models.VisibilitySettings.MeshElementIdList.Clear();
                var shape = DirectShape.CreateElement(doc, new ElementId(BuiltInCategory.OST_GenericModel));
                shape.ApplicationId = "Application id";
                shape.ApplicationDataId = "Geometry object id";
                Autodesk.Revit.DB.Color cyan = new Autodesk.Revit.DB.Color(0, 255, 255);
                // The override only sets a cyan projection line colour, and it is applied to the
                // active view alone, so other views show the shape with default graphics.
                OverrideGraphicSettings transGraphicSetting = new OverrideGraphicSettings();
                transGraphicSetting.SetProjectionLineColor(cyan);
                shape.SetShape(result.GetGeometricalObjects());

                ElleTro.Models.VisibilitySettings.MeshElementIdList.Add(shape.Id);
                doc.ActiveView.SetElementOverrides(shape.Id, transGraphicSetting);

                transaction.Commit();
            }
            
        }

        /// <summary>
        /// Deletes every shape recorded in MeshElementIdList and replaces them with a single face
        /// through the parent plate nodes, which is recorded in their place. Nothing happens at all
        /// when the list is null or empty.
        /// </summary>
        private void UnMeshPlates(Document doc, Dictionary<string, List<XYZ>> meshedPlateDict, Dictionary<string, XYZ> parentPlateDict,
               ElementId materialId)
        {
            using (Transaction transaction = new Transaction(doc, "Create tessellated direct shape"))
            {

                transaction.Start();

                // Because of this check, the parent face is drawn only when it replaces earlier
                // shapes; when no shape has been recorded, the plates stay undrawn.
                if (ElleTro.Models.VisibilitySettings.MeshElementIdList != null && ElleTro.Models.VisibilitySettings.MeshElementIdList.Count > 0)
                {
                    foreach (var item in ElleTro.Models.VisibilitySettings.MeshElementIdList)
                    {
                        Element meshElement = doc.GetElement(item);
                        if (meshElement != null)
                        {
                            doc.Delete(item);
                        }
                    }
                    ElleTro.Models.VisibilitySettings.MeshElementIdList.Clear();


                    TessellatedShapeBuilder builder = new TessellatedShapeBuilder();
                    builder.OpenConnectedFaceSet(true);

                    // All parent plate points form one polygon in the order the dictionary yields
                    // them, and that order decides how the face's edges run.
                    List<XYZ> nodes = parentPlateDict.Values.ToList();


                    // This repeats the caller's check, so an empty dictionary never reaches
                    // TessellatedFace.
                    if (parentPlateDict.Count > 0)
                    {

                        TessellatedFace face = new TessellatedFace(nodes, materialId);
                        builder.AddFace(face);

                        builder.CloseConnectedFaceSet();
                        builder.Build();
                        var result = builder.GetBuildResult();

                        var shape = DirectShape.CreateElement(doc, new ElementId(BuiltInCategory.OST_GenericModel));
                        shape.ApplicationId = "Application id";
                        shape.ApplicationDataId = "Geometry object id";

                        Autodesk.Revit.DB.Color cyan = new Autodesk.Revit.DB.Color(0, 255, 255);
                        OverrideGraphicSettings transGraphicSetting = new OverrideGraphicSettings();
                        transGraphicSetting.SetProjectionLineColor(cyan);
                        shape.SetShape(result.GetGeometricalObjects());
                        // The parent face is tracked in the same list as the meshed shapes, so the
                        // next MeshPlates or UnMeshPlates call deletes it before drawing.
                        ElleTro.Models.VisibilitySettings.MeshElementIdList.Add(shape.Id);
                        doc.ActiveView.SetElementOverrides(shape.Id, transGraphicSetting);
                    }


                }
        
               transaction.Commit();
            }
        }
        /// <summary>
        /// Creates one note per entry in the active view, showing the key at the entry's point.
        /// Each note has its own transaction, so notes created before an exception stay committed.
        /// </summary>
        public string TagPoints( Document doc, UIDocument uiDoc, Dictionary<string, XYZ> modifiedNodeDict, int color)
        {
            Autodesk.Revit.DB.SketchPlane _sketchPlane = findSketchPlane(doc, XYZ.BasisZ);

            Font font = new Font("Arial", 3f, FontStyle.Bold);
            foreach (var item in modifiedNodeDict)
            {
                using (Transaction transaction = new Transaction(doc, "Creating a Text note"))
                {
                  
                    Size _textSize = System.Windows.Forms.TextRenderer.MeasureText(item.Key, font);
                    // The width comes from the key's rendered pixel width; for example, 43 pixels
                    // gives 43 / 86 / 12 ≈ 0.0417 as the note width argument.
                    double textWidth = _textSize.Width / 86d / 12;
                    TextNoteOptions options = new TextNoteOptions();
                    
                    // Notes use the document's default text note type, so the settings below
                    // change that shared type.
                    options.TypeId = doc.GetDefaultElementTypeId(ElementTypeGroup.TextNoteType);

                    transaction.Start();
                    TextNote txt = TextNote.Create(doc, uiDoc.ActiveView.Id, item.Value, textWidth, item.Key, options);
                    // These parameters belong to the note type, not to the note, so they apply to
                    // every note of the default type, including notes created elsewhere.
                    txt.TextNoteType.get_Parameter(BuiltInParameter.LINE_COLOR).Set(color);
                    // Revit stores lengths in feet, and 0.00328084 feet is one millimetre of text
                    // height.
                    txt.TextNoteType.get_Parameter(BuiltInParameter.TEXT_SIZE).Set(0.00328084);
                    txt.TextNoteType.get_Parameter(BuiltInParameter.TEXT_WIDTH_SCALE).Set(0.0328084);
                    txt.TextNoteType.get_Parameter(BuiltInParameter.TEXT_STYLE_BOLD).Set(1);
                    string name = txt.Coord.X.ToString() + "/"
                        + txt.Coord.Y.ToString() + txt.Coord.Z.ToString();

                    transaction.Commit();
                }

            }
            return "Success";

        }

        /// <summary>
        /// Deletes, in one transaction, every text note of any type whose position exactly equals
        /// one of the given points. Because the match uses exact double equality, a note shifted by
        /// a rounding error is kept, and a member label that shares a node's point is removed too.
        /// </summary>
        public string UnTagPoints(Document doc, UIDocument uiDoc, Dictionary<string, XYZ> modifiedNodeDict, int color)
        {
            using (Transaction transaction = new Transaction(doc, "Creating a Text note"))
            {
                transaction.Start();

                List<XYZ> nodePointList = modifiedNodeDict.Values.ToList();

                var filter = new FilteredElementCollector(doc);
                ICollection<ElementId> ids = filter.OfClass(typeof(TextNote)).ToElementIds();
                foreach (var id in ids)
                {
                    TextNote text = doc.GetElement(id) as TextNote;

                    XYZ position = text.Coord;

                    var valueExists = nodePointList.Any(point => point.X == position.X &&
                             point.Y == position.Y && point.Z == position.Z);

                    if (valueExists)
                    {
                        doc.Delete(id);
                    }
                }
                transaction.Commit();
            }
            return "Success";
        }
        /// <summary>
        /// Returns the first sketch plane, in collector order, whose normal is almost equal to the
        /// given vector, or null when none matches.
        /// </summary>
        public static SketchPlane findSketchPlane(Document doc, XYZ normal)
        {
            SketchPlane orgSketchplaneElement = null;

            IEnumerable<SketchPlane> sketchplaneList = new FilteredElementCollector(doc)
              .OfClass(typeof(SketchPlane)).Cast<SketchPlane>();
            foreach (SketchPlane sketchplaneElement in sketchplaneList)
            {
                if (sketchplaneElement.GetPlane().Normal.IsAlmostEqualTo(normal))
                {
                    orgSketchplaneElement = sketchplaneElement;
                    break;
                }
            }
            return orgSketchplaneElement;
        }
        
        /// <summary>
        /// Labels each member, at the point returned for 50, with its design ratio rounded to three
        /// places: red from 1 upward and blue below.
        /// </summary>
        public string TagMembers(Document doc, UIDocument uiDoc, Newtonsoft.Json.Linq.JObject inputJsonModelObj, 
            Dictionary<string, double> memberPropertyDict)
        {

            Dictionary<string, XYZ> modifiedMemberDict = NodeUtil.GetMemberCoordPercentageMapping(inputJsonModelObj,50);
            int overColor = GetRevitTextColorFromSystemColor(System.Drawing.Color.FromArgb(255, 0, 0));
            int undercolor = GetRevitTextColorFromSystemColor(System.Drawing.Color.FromArgb(0, 0, 255));
            Autodesk.Revit.DB.SketchPlane _sketchPlane = findSketchPlane(doc, XYZ.BasisZ);

            Font font = new Font("Arial",3f, FontStyle.Bold);
            double designRatio = 0;
            foreach (var item in modifiedMemberDict)
            {
                // A member missing from memberPropertyDict gets 0 from TryGetValue and is labelled
                // "0" in blue; the out value is reset on each call, not carried over from the
                // previous member.
                memberPropertyDict.TryGetValue(item.Key, out designRatio);
                using (Transaction transaction = new Transaction(doc, "Creating a Text note"))
                {
                  
                    Size _textSize = System.Windows.Forms.TextRenderer.MeasureText(item.Key, font);
                    // The width is measured from the member key, although the note shows the
                    // ratio; for example, 35 pixels gives 35 / 70 / 10 = 0.05.
                    double textWidth = _textSize.Width / 70d / 10;
                    TextNoteOptions options = new TextNoteOptions();

                    options.TypeId = doc.GetDefaultElementTypeId(ElementTypeGroup.TextNoteType);

                    transaction.Start();
                    // Each colour has a note type of its own, copied once from the default type, so
                    // that the notes of other types keep their name and look.
                    string typeName = designRatio >= 1 ? "SeldeZaDesignNoteOver" : "SeldeZaDesignNote";
                    // FirstOrDefault finds the existing type on later calls, so the copy of the
                    // default text type is made only the first time a name is needed.
                    ElementType noteType = new FilteredElementCollector(doc).OfClass(typeof(TextNoteType)).Cast<ElementType>().FirstOrDefault(t => t.Name == typeName)
                        ?? ((ElementType)doc.GetElement(options.TypeId)).Duplicate(typeName);
                    options.TypeId = noteType.Id;
                    // Example: 0.98765 becomes "0.988" under the blue type, and 1.0 becomes "1"
                    // under the red one. ToString uses the current culture's decimal separator.
                    TextNote txt = TextNote.Create(doc, uiDoc.ActiveView.Id, item.Value, textWidth, Math.Round(designRatio, 3).ToString(), options);
                    // The colour is set on the type each time, so it holds for every note of that
                    // type, and the red and blue types never share a colour.
                    if (designRatio >= 1)
                    {
                        txt.TextNoteType.get_Parameter(BuiltInParameter.LINE_COLOR).Set(overColor); //red
                    }
                    else
                    {
                        txt.TextNoteType.get_Parameter(BuiltInParameter.LINE_COLOR).Set(undercolor); //blue
                    }

                    // Size, width factor and bold are set on whichever type was chosen, with the
                    // same values as the node labels.
                    txt.TextNoteType.get_Parameter(BuiltInParameter.TEXT_SIZE).Set(0.00328084);
                    txt.TextNoteType.get_Parameter(BuiltInParameter.TEXT_WIDTH_SCALE).Set(0.0328084);
                    txt.TextNoteType.get_Parameter(BuiltInParameter.TEXT_STYLE_BOLD).Set(1);
                    string name = txt.Coord.X.ToString() + "/"
                        + txt.Coord.Y.ToString() + txt.Coord.Z.ToString();
                    Debug.Print(name);

                    transaction.Commit();
                }
            }
            return "Success";

        }

        /// <summary>
        /// Removes design labels only at the current member midpoints. The note must have one of
        /// the design type names and an exactly matching position.
        /// </summary>
        public string UnTagMembers(Document doc, UIDocument uiDoc, Newtonsoft.Json.Linq.JObject inputJsonModelObj, 
            Dictionary<string, double> memberPropertyDict)
        {

            // Midpoints are recomputed from the current model, so a label left at an older
            // midpoint is not found here; the overload taking only the document removes those.
            Dictionary<string, XYZ> modifiedMemberDict = NodeUtil.GetMemberCoordPercentageMapping(inputJsonModelObj, 50);
            using (Transaction transaction = new Transaction(doc, "Deleting a Text note for Member"))
            {
                transaction.Start();

                List<XYZ> pointList = modifiedMemberDict.Values.ToList();

                var filter = new FilteredElementCollector(doc);
                ICollection<ElementId> ids = filter.OfClass(typeof(TextNote)).ToElementIds();
                foreach (var id in ids)
                {
                    TextNote text = doc.GetElement(id) as TextNote;
                    if (text.TextNoteType.Name != null && text.TextNoteType.Name.StartsWith("SeldeZaDesignNote")) 
                    {
                        XYZ position = text.Coord;

                        // Equality is exact on each coordinate, so a label is removed only when
                        // its stored point matches the recomputed midpoint exactly.
                        var valueExists = pointList.Any(point => point.X == position.X &&
                                 point.Y == position.Y && point.Z == position.Z);

                        if (valueExists)
                        {
                            doc.Delete(id);
                        }
                    }  
                }
                transaction.Commit();
            }

            return "Success";

        }

        /// <summary>
        /// Removes every note of the design types, wherever it sits.
        /// </summary>
        public string UnTagMembers(Document doc)
        {
            
            // All deletions share one transaction, so a failure before Commit rolls back every one
            // of them.
            using (Transaction transaction = new Transaction(doc, "Deleting a Text note for SeldeZa Member"))
            {
                transaction.Start();

                var filter = new FilteredElementCollector(doc);
                ICollection<ElementId> ids = filter.OfClass(typeof(TextNote)).ToElementIds();
                foreach (var id in ids)
                {
                    TextNote text = doc.GetElement(id) as TextNote;
                    // The prefix test matches both "SeldeZaDesignNote" and
                    // "SeldeZaDesignNoteOver", so red and blue labels are removed alike.
                    if (text.TextNoteType.Name != null && text.TextNoteType.Name.StartsWith("SeldeZaDesignNote"))
                    {
                        doc.Delete(id);
                    }
                }
                transaction.Commit();
            }

            return "Success";

        }
    }
}
