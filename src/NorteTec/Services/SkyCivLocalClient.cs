/*
 * Builds batched request objects for a remote structural-analysis API, posts them as JSON over
 * HTTP and reads the JSON reply into a SkyCivAPIResponse. The Generate methods copy credentials
 * and an optional session id from APIInputData into Auth and queue named functions in a fixed
 * order. Their Post counterparts send one request each and pick status, message, data and a new
 * session id out of the reply's "functions" array and "response" object. Every Post method creates
 * and disposes its own HttpClient, and all of them send to the single URL held in _apiUrl, which
 * is fixed at construction.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using System.Text;
using System.Threading.Tasks;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using SkyCivAPI.Models;

namespace NorteTec.Services
{
    public class SkyCivLocalClient
    {
        /// <summary>
        /// Endpoint used by every Post method; it is assigned only in the constructor.
        /// </summary>
        internal string _apiUrl;

        
        internal bool isTest = false;

        /// <summary>
        /// GeneratePostAnalysisModelRequestObject and GenerateDesignModelRequestObject overwrite
        /// username and token_ID each time they run, so these fields hold the credentials of the
        /// most recent such call.
        /// </summary>
        public string username = "";
		public string token_ID = "";
		public string filepath = "";
		public string filename = "";
		
		/// <summary>
		/// With no argument, the client targets the default endpoint written in the parameter list;
		/// Create passes an override taken from the environment.
		/// </summary>
		public SkyCivLocalClient(string apiUrl = "https://api.skyciv.com:8085/v3")
		{

            _apiUrl = apiUrl;
		}

        /// <summary>
        /// The client the commands use: the API URL comes from S3D_API_URL when it is set, else the
        /// client's default.
        /// </summary>
        public static SkyCivLocalClient Create()
        {
            // Both a missing variable (null) and an empty one fall back to the default
            // constructor.
            string apiUrl = Environment.GetEnvironmentVariable("S3D_API_URL");
            return string.IsNullOrEmpty(apiUrl) ? new SkyCivLocalClient() : new SkyCivLocalClient(apiUrl);
        }

		
		/// <summary>
		/// Functions are replaced only when a list is passed; with null, the request keeps whatever
		/// Functions value SkyCivRequestObject starts with.
		/// </summary>
		public SkyCivRequestObject GenerateRequestObject(APIInputData inputData, List<Function> functions = null)
		{
			SkyCivRequestObject request = new SkyCivRequestObject();
			string userName = inputData.UserName;
			string key = inputData.Key;
			string source = inputData.Source;
			request.Auth.Username = userName;
			request.Auth.Key = key;
			request.Auth.Source = source;
            if (functions != null)
            {
				request.Functions = functions;
            }
			// A null or empty SessionId both leave Auth.SessionId unset, so the request carries no
			// session.
			if (inputData.SessionId != null && !"".Equals(inputData.SessionId))
            {
				request.Auth.SessionId = inputData.SessionId;
			}
			return request;
		}

		/// <summary>
		/// Returns the raw HTTP message and the parsed body without inspecting status codes; the
		/// body must be a JSON object, or JObject.Parse throws.
		/// </summary>
		public async Task<SkyCivAPIResponse> PostRequest(SkyCivRequestObject request, int timeout)
        {
			SkyCivAPIResponse apiResponse = new SkyCivAPIResponse();
			try
			{
				using (var client = new HttpClient())
				{
					var req_json = Newtonsoft.Json.JsonConvert.SerializeObject(request);
					var req = new StringContent(req_json);
					// The timeout argument is in minutes: passing 5 gives a five-minute limit.
					client.Timeout = TimeSpan.FromMinutes(timeout);
					var response = client.PostAsync(_apiUrl, req).Result;

					string contents = await response.Content.ReadAsStringAsync();

					JObject content_jobj = JObject.Parse(contents);
					apiResponse.responseMessage = response;
					apiResponse.RespJsonObject = content_jobj;
					return apiResponse;
				}
			}
			catch (Exception ex)
			{
				throw ex;
			}
		}

		/// <summary>
		/// Unlike PostRequest, this also extracts the session id, the top-level status, message and
		/// data into the response fields and marks it Completed.
		/// </summary>
		public async Task<SkyCivAPIResponse> PostModel(SkyCivRequestObject request,int timeout)
        {
			try
			{
				using (var client = new HttpClient())
				{
					SkyCivAPIResponse apiResponse = new SkyCivAPIResponse();
					var req_json = Newtonsoft.Json.JsonConvert.SerializeObject(request);
					var req = new StringContent(req_json);
					client.Timeout = TimeSpan.FromMinutes(timeout);
					var response = client.PostAsync(_apiUrl, req).Result;

					string contents = await response.Content.ReadAsStringAsync();

					JObject content_jobj = JObject.Parse(contents);

					// The reply must carry a "functions" array; each entry is checked by name
					// rather than by position.
					for (int iter = 0; iter < content_jobj["functions"].Count(); iter++) 
					{
						if (content_jobj["functions"][iter]["function"] != null) 
						{
							if ("S3D.session.start".Equals(content_jobj["functions"][iter]["function"].ToString())) 
							{
								// Status is compared as text, so a numeric 0 and a string "0" both
								// count as success; only then is session_id stored.
								if (content_jobj["functions"][iter] != null && content_jobj["functions"][iter]["status"].ToString().Equals("0")) 
								{
									string session_id = content_jobj["functions"][iter]["session_id"].ToString();
									apiResponse.LastSessionId = session_id;
									
								}
							}
						}
					}

					// The top-level "response" object must exist with a status and, at the msg
					// read below, a msg.
					string status = content_jobj["response"]["status"].ToString();
					apiResponse.Status = status;

					// This default survives only when the reply has no "response.data".
					string data = "https://dev.skyciv.com/structural";
					StringBuilder dataStr = new StringBuilder("");

					if (content_jobj["response"]["data"] != null)
					{
						// Array data is flattened to text with a newline after each element, so
						// ["a","b"] becomes "a", newline, "b", newline.
						if (content_jobj["response"]["data"] is JArray)
						{
							for (int iter = 0; iter < content_jobj["response"]["data"].Count(); iter++) {
								string dataIter = content_jobj["response"]["data"][iter].ToString();
								dataStr.Append(dataIter).Append(System.Environment.NewLine);
							}
							data = dataStr.ToString();
						}
						else
						{

							data = content_jobj["response"]["data"].ToObject<string>();
						}
					}

					var msg = content_jobj["response"]["msg"].ToObject<string>();
					apiResponse.ResponseData = data;
					apiResponse.Msg = msg;
					apiResponse.responseMessage = response;
					apiResponse.Completed = true;
					return apiResponse;
				}
			}
			catch (Exception ex)
			{
				throw ex;
			}
		}

		/// <summary>
		/// Builds the full analysis batch: session start, model set, optional mesh, solve, model
		/// get and PDF report, in that order.
		/// </summary>
		public SkyCivRequestObject GenerateAnalysisRequestObject(APIInputData inputData)
		{
			SkyCivRequestObject request = new SkyCivRequestObject();

			SkyCivModelObject modelObject = inputData.ModelObject;
			string jsonModel = null;
            // A ModelObject, when present, is serialized and wins; JsonModel is used only when
            // ModelObject is null.
            if (modelObject != null)
            {
				jsonModel = JsonConvert.SerializeObject(modelObject);
			}
            if (jsonModel == null || jsonModel.Equals(""))
            {
				jsonModel = inputData.JsonModel;
			}

			string userName = inputData.UserName;
			string analysisType = inputData.AnalysisType;
			string key = inputData.Key;
			string jobName = inputData.JobName;
			string granularity = inputData.MeshGranularity;
			string method = inputData.MeshingMethod;
			request.Auth.Username = userName;
			request.Auth.Key = key;
			request.Auth.Source = inputData.Source;
			if (inputData.SessionId != null && !"".Equals(inputData.SessionId))
			{
				request.Auth.SessionId = inputData.SessionId;
			}
			List<Function> funcs = new List<Function>();
			// keep_open asks for the session to stay open after this batch, so the returned
			// session id can be reused through Auth.SessionId.
			Dictionary<string, string> paramsNullsession = new Dictionary<string, string>() {
				{"keep_open","true" }
			};
			funcs.Add(new Function("S3D.session.start",paramsNullsession));

			Dictionary<string, string> setModelParam = new Dictionary<string, string>() {
				{"s3d_model",jsonModel }
			};
			

			funcs.Add(new Function("S3D.model.set", setModelParam));
			Dictionary<string, string> meshModelParams = new Dictionary<string, string>() { {
				"granularity", granularity},
			 {"method",method}};
			// The mesh step is queued only when PlatesIncluded is true, so the list has six
			// functions with plates and five without.
			if (inputData.PlatesIncluded) {
				funcs.Add(new Function("S3D.model.mesh", meshModelParams));
            }
			// All parameter values are strings, including the flags "true" and the output format.
			Dictionary<string, string> solveModelParams = new Dictionary<string, string>() { {
				"analysis_type", analysisType},
			  {"repair_model","true"},
			  { "force_plate_mesh","true"},
			  	  { "format","json"}};
			funcs.Add(new Function("S3D.model.solve", solveModelParams));

			funcs.Add(new Function("S3D.model.get", new Dictionary<string, string>()));
			// NumberOfLC is passed unchanged as the report's load_combinations parameter.
			String loadCombinations = inputData.NumberOfLC;
			Dictionary<string, string> getAnalysisReports = new Dictionary<string, string>() { {
				"job_name",jobName},
				{
				"file_type","pdf"},
				{
				"load_combinations",loadCombinations
				}};

			funcs.Add(new Function("S3D.results.getAnalysisReport", getAnalysisReports));

			request.Functions = funcs;
			return request;
		}

		/// <summary>
		/// Reports the solve outcome: the status comes from the solve or report entry when present,
		/// and the message from whichever step failed.
		/// </summary>
		public async Task<SkyCivAPIResponse> PostForAnalysis(SkyCivRequestObject request, int timeout)
        {
			try
			{
				using (var client = new HttpClient())
				{
					SkyCivAPIResponse skyCivAPIResponse = new SkyCivAPIResponse();
					string json = JsonConvert.SerializeObject(request);
					var req = new StringContent(json);

					client.Timeout = TimeSpan.FromMinutes(timeout);
					// Unlike PostRequest and PostModel, this awaits the post instead of blocking
					// on Result.
					var response = await client.PostAsync(_apiUrl, req);

					string contents = await response.Content.ReadAsStringAsync();
					JObject content_jobj = JObject.Parse(contents);
					skyCivAPIResponse.RespJsonObject = content_jobj;
					skyCivAPIResponse.responseMessage = response;
					string data = "https://dev.skyciv.com/structural";

					string status = null;

					bool modelSolveFn = false;
					string modelSolvMsg = "";
					string modelSolvStatus = "";
					string modelSovlData = "";

					string analysisReportMsg = "";
					string analysisReportStatus = "";

				
					// Entries are read in array order, so a report entry after the solve entry
					// overwrites status; with solve "0" and report "1", status ends as "1".
					for (int iter = 0; iter < content_jobj["functions"].Count(); iter++) {
						if (content_jobj["functions"][iter]["function"] != null) {
							if ("S3D.model.solve".Equals(content_jobj["functions"][iter]["function"].ToString())) {
								status = content_jobj["functions"][iter]["status"].ToString();
								modelSolvStatus = content_jobj["functions"][iter]["status"].ToString();

								modelSolvMsg = content_jobj["functions"][iter]["msg"].ToString();
								data = content_jobj["functions"][iter]["data"].ToString();
								modelSovlData = data;
								
								modelSolveFn = true;
							}
							if ("S3D.results.getAnalysisReport".Equals(content_jobj["functions"][iter]["function"].ToString())) {
								status = content_jobj["functions"][iter]["status"].ToString();
								analysisReportMsg = content_jobj["functions"][iter]["msg"].ToString();
								analysisReportStatus = content_jobj["functions"][iter]["status"].ToString();
							}
							if ("S3D.session.start".Equals(content_jobj["functions"][iter]["function"].ToString())) {
								// The null-conditional read leaves LastSessionId null when the
								// entry has no session_id.
								string session_id = content_jobj["functions"][iter]["session_id"]?.ToString();
								skyCivAPIResponse.LastSessionId = session_id;
							}
						}
					}

					// With no solve entry in the reply, the top-level response status is used
					// instead.
					if (!modelSolveFn) {
						status = content_jobj["response"]["status"].ToString();
					}
					skyCivAPIResponse.Status = status;
					// On success ResponseData is the solve entry's data, or an empty string if
					// there was no solve entry.
					if (status != null && "0".Equals(status)) {
						data = modelSovlData;
						skyCivAPIResponse.ResponseData = data;
					} else {
						// Failure messages are chosen by priority: a failed solve first, then a
						// failed report, then the top-level message; the first two also replace
						// Status.
						if (modelSolvStatus != null && !"0".Equals(modelSolvStatus) && !"".Equals(modelSolvStatus)) {
							skyCivAPIResponse.Msg = modelSolvMsg;
							skyCivAPIResponse.Status = modelSolvStatus;
                        } else if (analysisReportStatus != null && !"0".Equals(analysisReportStatus) 
							&& !"".Equals(analysisReportStatus)) {
							skyCivAPIResponse.Msg = analysisReportMsg;
							skyCivAPIResponse.Status = analysisReportStatus;
						} else {
							var msg = content_jobj["response"]["msg"].ToString();
							skyCivAPIResponse.Msg = msg;
						}
					}
					skyCivAPIResponse.Completed = true;
					return skyCivAPIResponse;
				}
			}
			catch (Exception ex)
			{
				throw ex;
			}
		}

		/// <summary>
		/// Any unit system other than exactly "METRIC" (case-sensitive, null included) yields
		/// imperial units; the vertical axis is always z.
		/// </summary>
		public SkyCivModelObject GenerateNewBlankModel(string modelName, string unitSystem)
		{
			SkyCivModelObject model = new SkyCivModelObject();
			model.projectName = modelName;
			if (unitSystem == "METRIC")
			{
				model.Settings.Units = new APIUnits("metric");
			}
			else
			{
				model.Settings.Units = new APIUnits("imperial");
			}
			model.Settings.VerticalAxis = "z";
			return model;
		}

		/// <summary>
		/// A shorter batch than GenerateAnalysisRequestObject: session start, model set and solve
		/// only, with no mesh, model get, report or force_plate_mesh.
		/// </summary>
		public SkyCivRequestObject GeneratePostAnalysisModelRequestObject(APIInputData inputData)
		{
			SkyCivRequestObject request = new SkyCivRequestObject();

			SkyCivModelObject modelObject = inputData.ModelObject;
			string jsonModel = null;
			if (modelObject != null)
			{
				jsonModel = JsonConvert.SerializeObject(modelObject);
			}
			if (jsonModel == null || jsonModel.Equals(""))
			{
				jsonModel = inputData.JsonModel;
			}
            

            // These assignments update the instance fields as well as the request, so later
            // readers of username and token_ID see these values.
            username = inputData.UserName;
            token_ID = inputData.Key;
			string analysisType = inputData.AnalysisType;
			request.Auth.Username = username;
			request.Auth.Key = token_ID;
			request.Auth.Source = inputData.Source;
			if (inputData.SessionId != null && !"".Equals(inputData.SessionId))
			{
				request.Auth.SessionId = inputData.SessionId;
			}
			List<Function> funcs = new List<Function>();
			Dictionary<string, string> paramsNullsession = new Dictionary<string, string>() {
				{"keep_open","true" }
			};
			funcs.Add(new Function("S3D.session.start", paramsNullsession));

			Dictionary<string, string> setModelParam = new Dictionary<string, string>() {
				{"s3d_model",jsonModel }
			};

			funcs.Add(new Function("S3D.model.set", setModelParam));
			Dictionary<string, string> solveModelParams = new Dictionary<string, string>()
			{
				{"analysis_type" , analysisType},
				{"repair_model","true"},
				{"format","json"}
			};
			funcs.Add(new Function("S3D.model.solve", solveModelParams));
			request.Functions = funcs;
			return request;
		}

        /// <summary>
        /// The design batch has two functions: session start, then a member check that takes the
        /// model and design code together, with no separate model set.
        /// </summary>
        public SkyCivRequestObject GenerateDesignModelRequestObject(APIInputData inputData)
        {
			SkyCivRequestObject request = new SkyCivRequestObject();

            SkyCivModelObject modelObject = inputData.ModelObject;
			string jsonModel = null;
			if (modelObject != null)
			{
				jsonModel = JsonConvert.SerializeObject(modelObject);
			}
			if (jsonModel == null || jsonModel.Equals(""))
			{
				jsonModel = inputData.JsonModel;
			}

			username = inputData.UserName;
			token_ID = inputData.Key;
			string designCode = inputData.DesignCode;
			request.Auth.Username = username;
			request.Auth.Key = token_ID;
			request.Auth.Source = inputData.Source;
			if (inputData.SessionId != null && !"".Equals(inputData.SessionId))
			{
				request.Auth.SessionId = inputData.SessionId;
			}
			List<Function> funcs = new List<Function>();
			Dictionary<string, string> paramsNullsession = new Dictionary<string, string>() {
				{"keep_open","true" }
			};
			funcs.Add(new Function("S3D.session.start", paramsNullsession));

			Dictionary<string, string> setModelParam = new Dictionary<string, string>() {
				{"s3d_model",jsonModel },
				{"design_code", designCode}
			};
			funcs.Add(new Function("S3D.design.member.check", setModelParam));
			
			request.Functions = funcs;
			return request;
		}

        /// <summary>
        /// Parses a design reply much like PostForAnalysis, but the status comes only from the
        /// member check entry or the top-level response.
        /// </summary>
        public async Task<SkyCivAPIResponse> PostForDesign(SkyCivRequestObject request, int timeout)
        {
			try
			{
				using (var client = new HttpClient())
				{
					SkyCivAPIResponse skyCivAPIResponse = new SkyCivAPIResponse();
					string json = JsonConvert.SerializeObject(request);
					var req = new StringContent(json);

					client.Timeout = TimeSpan.FromMinutes(timeout);
					var response = await client.PostAsync(_apiUrl, req);

					string contents = await response.Content.ReadAsStringAsync();
					JObject content_jobj = JObject.Parse(contents);
					skyCivAPIResponse.RespJsonObject = content_jobj;
					skyCivAPIResponse.responseMessage = response;
					string data = "https://dev.skyciv.com/structural";

					string status = null;

					bool funDesignCheck = false;
					string designFunChkMsg = "";
					string designFunChckStatus = "";
					
					for (int iter = 0; iter < content_jobj["functions"].Count(); iter++)
					{
						if (content_jobj["functions"][iter]["function"] != null)
						{
							if ("S3D.design.member.check".Equals(content_jobj["functions"][iter]["function"].ToString()))
							{
								status = content_jobj["functions"][iter]["status"].ToString();
								designFunChckStatus = content_jobj["functions"][iter]["status"].ToString();

								designFunChkMsg = content_jobj["functions"][iter]["msg"].ToString();
								funDesignCheck = true;
							}
							if ("S3D.session.start".Equals(content_jobj["functions"][iter]["function"].ToString()))
							{
								string session_id = content_jobj["functions"][iter]["session_id"]?.ToString();
								skyCivAPIResponse.LastSessionId = session_id;
							}
						}
					}

					// With no member check entry in the reply, the top-level response status is
					// used.
					if (!funDesignCheck)
					{
						status = content_jobj["response"]["status"].ToString();
					}
					skyCivAPIResponse.Status = status;
					if (status != null && "0".Equals(status))
					{
						// Index 1 is the member check's position in requests built by
						// GenerateDesignModelRequestObject, after session start; for any other
						// layout this reads whatever entry is second.
						data = content_jobj["functions"][1]["data"].ToString();
						var msg = content_jobj["functions"][1]["msg"].ToObject<string>();
						skyCivAPIResponse.ResponseData = data;
						skyCivAPIResponse.Msg = msg;
					}
                    else
                    {
						// A failed check supplies the message but, unlike PostForAnalysis, Status
						// keeps the value already set above.
						if (designFunChckStatus != null && !"0".Equals(designFunChckStatus) && !"".Equals(designFunChckStatus))
						{
							skyCivAPIResponse.Msg = designFunChkMsg;
						}
						else
						{
							var msg = content_jobj["response"]["msg"].ToString();
							skyCivAPIResponse.Msg = msg;
						}
					}
					skyCivAPIResponse.Completed = true;
					return skyCivAPIResponse;
				}
			}
			catch (Exception ex)
			{
				throw ex;
			}


		}
    }
}
