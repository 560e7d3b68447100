using System.IO;
using Autodesk.Revit.DB;
using System.Linq;
using System.Collections.Generic;
using System;
using Autodesk.Revit.UI.Selection;

namespace NorteTec.Services
{
    /// <summary>
    /// Replaces selected elements with generic-model direct shapes built from their longest edge.
    /// </summary>
    public class IFCImporterService
    {
        public IFCImporterService()
        {

        }

        /// <summary>
        /// Convert each selected element into a line and log its bounding box
        /// </summary>
        public void ConvertIFC(Document doc, ElementSet elementsSelected)
        {
            // The count of created shapes is tallied but never returned.
            int createdCount = 0;
            string nameSubString = doc.Title;
            // Bounds are appended rather than overwritten, so repeated runs on the document add to
            // one file beside it.
            string logPath = Path.Combine(Path.GetDirectoryName(doc.PathName), nameSubString + ".txt");
            foreach (Element element in elementsSelected)
            {
                ElementId shapeId = CreateLineForElement(doc, element, logPath);
                if (null != shapeId) createdCount++;
            }
        }


        /// <summary>
        /// Convert the element into a line placed at its centre
        /// </summary>
        ElementId CreateLineForElement(Document doc, Element element, string logPath)
        {
            ElementId id = null;
            Autodesk.Revit.DB.GeometryElement geometry = GetElementGeometry(element);
            // Elements that have no solid edges yield null here and are skipped, so no shape is
            // created and nothing is logged for them.
            Edge edgeline = GetLongestEdge(geometry);
            if (null != edgeline)
            {
                Curve crv = edgeline.AsCurve();
                id = CreateDirectShapeLine(doc, crv, GetCategory(element));
                // The mark is set before the move, and both run on the new shape.
                SetMarkFromElement(doc, element, id);
                // Shifts the curve midpoint onto the solid centroid. When no solid has edges it
                // falls back to the bounding-box middle, which throws if the element has no
                // bounding box.
                XYZ delta = (GetCentroid(geometry) ?? GetElementMiddle(element)) - crv.Evaluate(0.5, true);
                ElementTransformUtils.MoveElement(doc, id, delta);
                // The bounding box is read after the move, so the logged bounds are in final
                // positions.
                BoundingBoxXYZ bb = doc.GetElement(id).get_BoundingBox(null);
                XYZ bbmin = bb.Min;
                XYZ bbmax = bb.Max;

                string minPointsStr = "Min " + bbmin.X + "," + bbmin.Y + ","
                                        + bbmin.Z + Environment.NewLine;

                minPointsStr = minPointsStr + ("Max " + bbmax.X + ","
                                            + bbmax.Y + "," + bbmax.Z + Environment.NewLine);

                System.IO.File.AppendAllText(logPath, minPointsStr);
            }

            return id;
        }

        /// <summary>
        /// Get centroid
        /// </summary>
        public static XYZ GetCentroid(GeometryElement geometry)
        {
            foreach (GeometryObject gObj in geometry)
            {
                Solid solid = gObj as Solid;
                // Only the first solid that has edges counts; any later solids in the geometry are
                // ignored.
                if (null != solid && solid.Edges.Size > 0) return solid.ComputeCentroid();
            }
            return null;
        }

        /// <summary>
        /// Get Element Middle
        /// </summary>
        public static XYZ GetElementMiddle(Element elem) => GetBoundingBoxMiddle(elem.get_BoundingBox(null));


        /// <summary>
        /// Create a direct shape holding the given curve
        /// </summary>
        ElementId CreateDirectShapeLine(Document doc, Curve longestEdge, BuiltInCategory cat)
        {
            DirectShape ds = DirectShape.CreateElement(doc, new ElementId(cat));
            ds.SetShape(new List<GeometryObject>() { longestEdge });
            return ds.Id;
        }

        /// <summary>
        /// Get bounding, return middle
        /// </summary>
        public static XYZ GetBoundingBoxMiddle(BoundingBoxXYZ box) => (box.Max + box.Min) * 0.5;


        /// <summary>
        /// Write the source element's category, level and id into the mark of the new shape
        /// </summary>
        void SetMarkFromElement(Document doc, Element elem, ElementId id)
        {
            // Throws when the element has no category.
            string mark = elem.Category.Name + ",";
            try
            {
                // Elements without this parameter throw here, and the level is then left out of
                // the mark, giving "Category,Id".
                mark += elem.get_Parameter(BuiltInParameter.STRUCTURAL_FOUNDATION_LEVEL_PARAM).AsValueString() + ",";
            }
            catch (Exception c) { }
            string markText = mark + elem.Id.ToString();
            doc.GetElement(id).get_Parameter(BuiltInParameter.ALL_MODEL_MARK).Set(markText);
        }


        /// <summary>
        /// Category used for the created shape
        /// </summary>
        public static BuiltInCategory GetCategory(Autodesk.Revit.DB.Element e)
        {
            return BuiltInCategory.OST_GenericModel;
        }


        /// <summary>
        /// This method will get the geometry for an element 
        /// both for Familty Instance and another one like, Foundation, Structural Framing, etc..
        /// </summary>
        private GeometryElement GetElementGeometry(Autodesk.Revit.DB.Element elem) => !(elem is Autodesk.Revit.DB.FamilyInstance) ? GetPlainElementGeometry(elem) : GetFamilyInstanceGeometry((Autodesk.Revit.DB.FamilyInstance)elem);

        /// <summary>
        /// Geometry of family
        /// </summary>
        public static GeometryElement GetFamilyInstanceGeometry(Autodesk.Revit.DB.FamilyInstance f) { Options options = new Options() { ComputeReferences = false }; return f.GetOriginalGeometry(options).GetTransformed(f.GetTransform()); }

        /// <summary>
        /// Geometry of element
        /// </summary>
        public static Autodesk.Revit.DB.GeometryElement GetPlainElementGeometry(Autodesk.Revit.DB.Element elem)
        {
            // The references requested here are not used by the edge or centroid code.
            Autodesk.Revit.DB.Options options = new Autodesk.Revit.DB.Options() { ComputeReferences = true };
            Autodesk.Revit.DB.GeometryElement elementGeometry = elem.get_Geometry(options);

            // A lone GeometryInstance is unwrapped so its solids appear in model coordinates;
            // otherwise the edge search would see no Solid at the top level.
            if (null != elementGeometry && elementGeometry.Count<Autodesk.Revit.DB.GeometryObject>() == 1 && elementGeometry.First<Autodesk.Revit.DB.GeometryObject>() is Autodesk.Revit.DB.GeometryInstance)
                elementGeometry = (elementGeometry.First<Autodesk.Revit.DB.GeometryObject>() as Autodesk.Revit.DB.GeometryInstance).GetInstanceGeometry();

            return elementGeometry;
        }

        /// <summary>
        /// Get the longest edge from geometry
        /// </summary>
        public static Edge GetLongestEdge(Autodesk.Revit.DB.GeometryElement geometry)
        {
            Autodesk.Revit.DB.Edge edgeline;

            try
            {
                // Aggregate throws on an empty list, and that case returns null. With equal
                // lengths the later edge wins, so for edges of 2, 5 and 5 the second 5 is chosen.
                edgeline = GetAllEdges(geometry).Aggregate((i1, i2) => i1.ApproximateLength <= i2.ApproximateLength ? i2 : i1);
            }
            catch (Exception v) { edgeline = null; }
            return edgeline;
        }

        /// <summary>
        /// Get all edges in memory
        /// </summary>
        public static List<Edge> GetAllEdges(GeometryElement geometry)
        {
            List<Edge> edges = new List<Edge>();
            foreach (GeometryObject gObj in geometry)
            {
                Solid solid = gObj as Solid;
                if (null != solid && solid.Edges.Size > 0)
                {
                    foreach (Edge oneEdge in solid.Edges)
                        edges.Add(oneEdge);
                }
            }
            return edges;
        }

        /// <summary>
        /// Return the model elements 
        /// by filtering all elements using the filtered element collector
        /// </summary>
        private IList<Element> GetAllModelElements(Document doc)
        {
            List<Element> modelElements = new List<Element>();
            FilteredElementCollector modelCollector = new FilteredElementCollector(doc)
                                                        .WhereElementIsNotElementType();
            foreach (Element element in modelCollector)
            {
                // Keeps only elements whose category carries material quantities, which leaves out
                // annotations and other non-physical items.
                if (element.Category != null && element.Category.HasMaterialQuantities)
                {
                    modelElements.Add(element);
                }
            }

            return modelElements;
        }

    }

}
