/*
 * Limits interactive element picking in Revit to elements that carry solid or mesh geometry.
 * AllowElement hands each candidate to HasSolidGeometry and turns any exception into a rejection.
 * AllowReference rejects every reference, so only whole elements can be picked. HasSolidGeometry
 * reads the element's geometry, unwraps a lone instance into its instance geometry, and accepts on
 * the first Solid or Mesh it meets.
 */
using Autodesk.Revit.DB;
using Autodesk.Revit.UI.Selection;
using System;
using System.Linq;

namespace NorteTec.Models
{
    public class IFCSelectionFilter : ISelectionFilter
    {
        public bool AllowElement(Element elem)
        {
            try
            {
                return HasSolidGeometry(elem);
            }
            catch (Exception)
            {
                return false;
            }
        }

        public bool AllowReference(Reference reference, XYZ position)
        {
            // Not used.
            return false;
        }

        public bool HasSolidGeometry(Element elem)
        {
            Options elementGeometryOptions = new Options();

            elementGeometryOptions.ComputeReferences = true;
            GeometryElement elementGeometry = elem.get_Geometry(elementGeometryOptions);

            // Elements that return no geometry for these options are rejected.
            if (null == elementGeometry)
            {
                return false;
            }

            // When elements have been grouped GetGeometry returns a GeometryElement with a single GeometryInstance.
            if (elementGeometry.Count() == 1 && elementGeometry.First() is GeometryInstance)
            {
                // Flatten the GeometryElement to its non-instanced geometry.
                elementGeometry = (elementGeometry.First() as GeometryInstance).GetInstanceGeometry();
            }

            // Only top-level objects are checked, so a Solid nested in a further GeometryInstance
            // is not found. The same holds for one inside several instances that were left
            // unwrapped.
            foreach (GeometryObject geomObject in elementGeometry)
            {
                if (geomObject is Solid || geomObject is Mesh)
                {
                    return true;
                }
            }

            return false;
        }
    }
}
