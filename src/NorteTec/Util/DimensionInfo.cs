/*
 * Pairs a shape name with named dimension values; both properties start null.
 */
using Autodesk.Revit.DB;
using System.Collections.Generic;
using System.Net.Http;

namespace NorteTec.Util
{
    public class DimensionInfo
    {
        public string Shape { get; set; }
        public Dictionary<string, double> DimsDict { get; set; }
        public DimensionInfo()
        {

        }
    }

}
