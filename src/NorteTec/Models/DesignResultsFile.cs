using System.IO;
using Newtonsoft.Json.Linq;
using SkyCivAPI.Models;

namespace NorteTec.Models
{
    /// <summary>
    /// The "&lt;model&gt;_design.json" file beside the saved model: the data of the
    /// S3D.design.member.check reply as it came, since DesignDisplayUtil reads its values by
    /// position. DesignCodeCommand writes it; the design result commands read it.
    /// </summary>
    public static class DesignResultsFile
    {
        public const string NoResultsMessage = "This model has no design results yet. Please run Start Member Design first.";

        public static string GetPath(string modelPath)
        {
            return Path.ChangeExtension(modelPath, null) + "_design.json";
        }

        public static void Write(string modelPath, SkyCivAPIResponse response)
        {
            File.WriteAllText(GetPath(modelPath), response.ResponseData);
        }

        /// <summary>
        /// Null when the model has no design results yet.
        /// </summary>
        public static JObject Read(string modelPath)
        {
            string path = GetPath(modelPath);
            return File.Exists(path) ? JObject.Parse(File.ReadAllText(path)) : null;
        }
    }
}
