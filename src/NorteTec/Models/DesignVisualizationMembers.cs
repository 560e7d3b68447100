/*
 * Holds two lookups of doubles: one keyed by Revit XYZ points, one by property-name strings.
 */
using Autodesk.Revit.DB;
using System.Collections.Generic;

namespace NorteTec.Models
{

    public class DesignVisualizationMembers
    {
        public Dictionary<XYZ, double> DisplayDict { get; set; }
        public Dictionary<string, double> MemberPropertyDict { get; set; }
    }
}
