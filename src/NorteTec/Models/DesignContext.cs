/*
 * Carries a single design code string and no other state.
 */
using Autodesk.Revit.DB;

namespace NorteTec.Models
{
    public class DesignContext
    {
        public string DesignCode { get; set; }
    }
}
