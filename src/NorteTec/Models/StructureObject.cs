/*
 * Models a structural analysis input document serialized with Newtonsoft.Json, where each property
 * maps to the JSON key in its JsonProperty attribute. Besides the dataVersion and job_id defaults,
 * only settings starts filled, with a fresh Settings; every list stays null until assigned or
 * deserialized. Parse reads such a document from disk but returns it untyped.
 */
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using SkyCivAPI.Models;
using System.IO;

namespace NorteTec.Models
{

    /*Each item within the "PL" array denotes a load case.  i.e. 
            "PL": [
                {
                    "name": "Default", 
                    "node": [], 
                    "member": [], 
                    "plate": [], 
                    "self_weight": 1
                }
            ]

       There are three sub-classes that are nested in the above snippet of the json file: node, member, and plate. 
    */

    public class StructureObject
    {
        /// <summary>
        /// Defaults to 19 and is written out as is unless a caller changes it.
        /// </summary>
        [JsonProperty("dataVersion")]
        public int dataVersion { get; set; } = 19;

        [JsonProperty("job_id")]
        public string job_id { get; set; } = "";


        [JsonProperty("settings")]
        public Settings settings { get; set; } = new Settings();

        [JsonProperty("details")]
        public List<dynamic> details { get; set; }

        [JsonProperty("nodes")]
        public List<List<double>> nodes { get; set; }

        /// <summary>
        /// The C# name is members, but the JSON key is "elements".
        /// </summary>
        [JsonProperty("elements")]
        public List<Member> members { get; set; }

        [JsonProperty("sections")]
        public List<Section> sections { get; set; }

        [JsonProperty("materials")]
        public List<Material> materials { get; set; }

        [JsonProperty("supports")]
        public List<Support> supports { get; set; }

        [JsonProperty("PL")]
        public List<PL> PL { get; set; }

        [JsonProperty("plates")]
        public List<Plate> plates { get; set; }

        /// <summary>
        /// Returns a new empty StructureObject when the file is missing, and a Newtonsoft dynamic
        /// JSON token when the file holds readable JSON. Returns null when reading or parsing
        /// throws, after writing the exception to the console. Callers must therefore handle all
        /// three shapes.
        /// </summary>
        public static dynamic Parse(string jsonPath)
        {
            try
            {
                if (!File.Exists(jsonPath)) return new StructureObject();
                var data = File.ReadAllText(jsonPath);
                return JsonConvert.DeserializeObject<dynamic>(data);
            }
            catch (Exception ex)
            {
                System.Console.WriteLine("Exception when parsing json file: " + ex);
                return null;
            }
        }
    }
}
