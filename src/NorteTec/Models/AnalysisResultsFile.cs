using System.IO;
using System.Linq;
using Newtonsoft.Json.Linq;
using SkyCivAPI.Models;

namespace NorteTec.Models
{
    /// <summary>
    /// The "&lt;model&gt;_analysis.json" file beside the saved model: {"model": the model that
    /// S3D.model.get returned, "results": the solve data, "report": the report links}. The analysis
    /// commands write it; the result commands read it.
    /// </summary>
    public class AnalysisResultsFile
    {
        public JObject model { get; set; }
        public JObject results { get; set; }
        public JObject report { get; set; }

        public static string GetPath(string modelPath)
        {
            return Path.ChangeExtension(modelPath, null) + "_analysis.json";
        }

        public static void Write(string modelPath, SkyCivAPIResponse response)
        {
            JObject file = new JObject
            {
                ["model"] = FunctionData(response.RespJsonObject, "S3D.model.get"),
                ["results"] = JObject.Parse(response.ResponseData),
                ["report"] = FunctionData(response.RespJsonObject, "S3D.results.getAnalysisReport")
            };
            File.WriteAllText(GetPath(modelPath), file.ToString());
        }

        public static AnalysisResultsFile Read(string modelPath)
        {
            JObject file = JObject.Parse(File.ReadAllText(GetPath(modelPath)));
            return new AnalysisResultsFile
            {
                model = (JObject)file["model"],
                results = (JObject)file["results"],
                report = (JObject)file["report"]
            };
        }

        private static JObject FunctionData(JObject reply, string function)
        {
            JToken entry = reply["functions"].FirstOrDefault(f => (string)f["function"] == function);
            return entry?["data"] as JObject ?? new JObject();
        }
    }
}
