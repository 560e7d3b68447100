/*
 * Turns a SkyCiv plate pressure into a Revit area load. The JSON structure's pressures list is
 * searched for the given plate, the pressure's x, y and z magnitudes are scaled into a force
 * vector, and an AreaLoad is created on the plate's Revit element over the supplied boundary
 * loops.
 */
using Autodesk.Revit.DB;
using Autodesk.Revit.DB.Structure;
using Autodesk.Revit.UI;
using Microsoft.SqlServer.Server;
using Newtonsoft.Json;
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq.Expressions;
using System.Net.Http;
using System.Runtime.Serialization.Json;
using System.Windows.Forms;
using NorteTec.Models;
using Parameter = Autodesk.Revit.DB.Parameter;

namespace NorteTec.Services
{
    public partial class SkyCivToRevitService
    {
        
        public static void HandlePlatePressures(Document doc, dynamic structure_obj, Level level, int plate_id, IList<CurveLoop> loops, Dictionary<int, ElementId> plateElementDict)
        {
            string vertical_axis = (string)structure_obj["settings"]["vertical_axis"];
            dynamic pressure_settings = null;
            // Entries are scanned in order, and only the first one whose plate_id matches is used.
            foreach (var p in structure_obj["pressures"])
            {
                if (p != null)
                {
                    var pressure = p.First;
                    var plates = structure_obj["plates"];
                    if (pressure["plate_id"] == plate_id)
                    {
                        pressure_settings = pressure;
                        break;
                    }
                }
            }
            
            // With no matching entry, nothing is created.
            if (pressure_settings != null)
            {
                // Each magnitude is multiplied by area_load_conv_factor; for example, z_mag -2
                // with a factor of 1000 gives (0, 0, -2000).
                var direction1 = new XYZ(
                    area_load_conv_factor * pressure_settings["x_mag"].Value,
                    area_load_conv_factor * pressure_settings["y_mag"].Value,
                    area_load_conv_factor * pressure_settings["z_mag"].Value
                );
                try
                {

                    AreaLoad areaLoad = null;

                    // The plate number is the key for the host element's id.
                    plateElementDict.TryGetValue(Convert.ToInt32(plate_id), out ElementId plateElementId);
                    areaLoad = AreaLoad.Create(doc, plateElementId, loops, direction1, (AreaLoadType)null);

                }
                catch (Exception)
                {
                    
                }
            }

        }
    }
}
