// Small working replacement for the web API's model library (SkyCivAPI.Models): the request, its
// input and the reply that SkyCivLocalClient builds, sends and fills. The JSON names are those the
// AnalysisService stand-in reads.
using System.Collections.Generic;
using System.Net.Http;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace SkyCivAPI.Models
{
    /// <summary>
    /// Only SkyCivRequestObject and its Auth and Function parts carry JSON names; APIInputData and
    /// SkyCivAPIResponse are plain holders, and a null SessionId leaves session_id out of the auth
    /// object.
    /// </summary>
    public class APIInputData
    {
        public string UserName { get; set; }
        public string Key { get; set; }
        public string Source { get; set; }
        public string SessionId { get; set; }
        public SkyCivModelObject ModelObject { get; set; }
        public string JsonModel { get; set; }
        public string AnalysisType { get; set; }
        public string JobName { get; set; }
        public string MeshGranularity { get; set; }
        public string MeshingMethod { get; set; }
        public bool PlatesIncluded { get; set; }
        public string NumberOfLC { get; set; }
        public string DesignCode { get; set; }
    }

    public class Auth
    {
        [JsonProperty("username")]
        public string Username { get; set; }

        [JsonProperty("key")]
        public string Key { get; set; }

        [JsonProperty("source")]
        public string Source { get; set; }

        [JsonProperty("session_id", NullValueHandling = NullValueHandling.Ignore)]
        public string SessionId { get; set; }
    }

    public class Function
    {
        public Function(string name, Dictionary<string, string> arguments)
        {
            Name = name;
            Arguments = arguments;
        }

        [JsonProperty("function")]
        public string Name { get; set; }

        [JsonProperty("arguments")]
        public Dictionary<string, string> Arguments { get; set; }
    }

    public class SkyCivRequestObject
    {
        [JsonProperty("auth")]
        public Auth Auth { get; set; } = new Auth();

        [JsonProperty("functions")]
        public List<Function> Functions { get; set; } = new List<Function>();
    }

    public class SkyCivAPIResponse
    {
        public HttpResponseMessage responseMessage { get; set; }
        public JObject RespJsonObject { get; set; }
        public string LastSessionId { get; set; }
        public string Status { get; set; }
        public string ResponseData { get; set; }
        public string Msg { get; set; }
        public bool Completed { get; set; }
    }
}
