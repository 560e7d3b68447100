// Plain stand-in for the S3D analysis web API. It answers the POST bodies that SkyCivLocalClient
// sends: it keeps sessions and their models, meshes 4-node plates into n x n quads, returns the
// model, serves the report pages it links, and returns results and design objects for every load
// case, node, member and meshed plate of the posted model.
// It does NOT analyse: the reactions share each load case's total applied load (point loads,
// moments, line loads and pressures, in the model's own units; self weight is not weighed) equally
// among the supported nodes, and every other result value and every design ratio is 0.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using System.Threading;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace AnalysisService
{
    /// <summary>
    /// Listens with an HttpListener on one background thread and handles one request at a time. A
    /// POST body goes through Answer, which checks the auth fields and runs each listed function
    /// through Run against a Session kept in the shared sessions dictionary. Any other method is
    /// served by ServeReport from the report lines that the session stored. A session must be
    /// started before any other function, a model must be set before mesh, get or solve, and solve
    /// must come before getAnalysisReport; S3D.design.member.check sets the model and solves in one
    /// call. Each model set replaces the meshed plates and clears the stored results.
    /// </summary>
    public class AnalysisServer
    {
        private class Session
        {
            public string Id;
            public JObject Model;
            public JObject Results;
            public Dictionary<string, List<string>> Reports = new Dictionary<string, List<string>>();
        }

        private static readonly string[] MemberDisplacements = { "displacement_x", "displacement_y", "displacement_z", "displacement_sum", "rotation_x", "rotation_y", "rotation_z" };
        private static readonly string[] MemberForces = { "axial_force", "shear_force_y", "shear_force_z", "torsion", "bending_moment_y", "bending_moment_z" };
        private static readonly string[] MemberStresses = { "axial_stress", "top_bending_stress_y", "top_bending_stress_z", "btm_bending_stress_y", "btm_bending_stress_z", "shear_stress_y", "shear_stress_z", "torsion_stress" };
        private static readonly string[] MemberPeaks = { "displacement_x", "displacement_y", "displacement_z", "axial_force", "shear_force_y", "shear_force_z", "torsion", "bending_moment_y", "bending_moment_z" };
        private static readonly string[] PlateForces = { "force_x", "force_y", "force_xy", "force_xz", "force_yz", "moment_x", "moment_y", "moment_xy" };
        private static readonly string[] PlateMinMax = new[] { "stress_major_principal", "stress_minor_principal", "stress_von_mises", "stress_xx", "stress_yy", "stress_xy", "stress_max_shear" }
            .SelectMany(q => new[] { q + "_top", q + "_btm" }).Concat(PlateForces).ToArray();
        private static readonly string[] PlateDisplacements = { "displacement_x", "displacement_y", "displacement_z", "displacement_sum" };
        private static readonly string[] PlateStresses = { "stress_xy_top", "stress_von_mises_top", "stress_major_principal_top", "stress_minor_principal_top" };
        private static readonly string[] DesignChecks = { "axial", "moment_z", "moment_y", "shear_z", "shear_y", "combined", "slender", "displacement" };
        private static readonly string[] LoadKinds = { "point_loads", "moments", "distributed_loads", "pressures", "self_weight" };

        private readonly HttpListener listener = new HttpListener();
        private readonly Dictionary<string, Session> sessions = new Dictionary<string, Session>();
        private int sessionCount;

        public AnalysisServer(int port)
        {
            Url = "http://127.0.0.1:" + port + "/";
            listener.Prefixes.Add(Url);
        }

        public string Url { get; }

        public void Start()
        {
            listener.Start();
            new Thread(Serve) { IsBackground = true }.Start();
        }

        public void Stop()
        {
            listener.Close();
        }

        private void Serve()
        {
            while (true)
            {
                HttpListenerContext context;
                try
                {
                    context = listener.GetContext();
                }
                catch (Exception)
                {
                    return;
                }
                try
                {
                    if (context.Request.HttpMethod == "POST")
                    {
                        string body = new StreamReader(context.Request.InputStream, Encoding.UTF8).ReadToEnd();
                        Reply(context, 200, "application/json", Encoding.UTF8.GetBytes(Answer(body).ToString(Formatting.None)));
                    }
                    else
                    {
                        ServeReport(context);
                    }
                }
                catch (Exception ex)
                {
                    Reply(context, 500, "text/plain", Encoding.UTF8.GetBytes(ex.Message));
                }
            }
        }

        private static void Reply(HttpListenerContext context, int code, string type, byte[] bytes)
        {
            context.Response.StatusCode = code;
            context.Response.ContentType = type;
            context.Response.ContentLength64 = bytes.Length;
            context.Response.OutputStream.Write(bytes, 0, bytes.Length);
            context.Response.Close();
        }

        private static JToken Get(JObject obj, params string[] names)
        {
            return names.Select(n => obj?[n]).FirstOrDefault(t => t != null && t.Type != JTokenType.Null);
        }

        private static JObject Failure(string msg)
        {
            return new JObject { ["response"] = new JObject { ["status"] = 1, ["msg"] = msg }, ["functions"] = new JArray() };
        }

        /// <summary>
        /// Runs the request's functions in order and stops at the first that fails.
        /// </summary>
        private JObject Answer(string body)
        {
            JObject request;
            try
            {
                request = JObject.Parse(body);
            }
            catch (JsonException)
            {
                return Failure("The request is not a JSON object.");
            }
            var auth = Get(request, "auth", "Auth") as JObject;
            // Any non-empty username and key are accepted here, unlike the real S3D service, which
            // checks them against an account.
            if (string.IsNullOrEmpty((string)Get(auth, "username", "Username")) || string.IsNullOrEmpty((string)Get(auth, "key", "Key")))
            {
                return Failure("Authentication failed: a username and an API key are required.");
            }
            sessions.TryGetValue((string)Get(auth, "session_id", "SessionId") ?? "", out Session session);

            var entries = new JArray();
            var reply = new JObject { ["response"] = new JObject { ["status"] = 0, ["msg"] = "No functions were run." }, ["functions"] = entries };
            foreach (var function in (Get(request, "functions", "Functions") as JArray ?? new JArray()).OfType<JObject>())
            {
                string name = (string)Get(function, "function", "name");
                var args = Get(function, "arguments", "params", "parameters") as JObject ?? new JObject();
                var entry = new JObject { ["function"] = name, ["status"] = 0, ["msg"] = "", ["data"] = null };
                if (name == "S3D.session.start")
                {
                    if (session == null)
                    {
                        session = new Session { Id = "s-" + (++sessionCount) };
                        sessions[session.Id] = session;
                    }
                    entry["session_id"] = session.Id;
                    entry["msg"] = "Session " + session.Id + " started.";
                }
                else if (session == null)
                {
                    entry["status"] = 1;
                    entry["msg"] = "No session: S3D.session.start must come first.";
                }
                else
                {
                    string error;
                    try
                    {
                        error = Run(session, name, args, entry);
                    }
                    catch (Exception ex)
                    {
                        error = name + " failed: " + ex.Message;
                    }
                    if (error != null)
                    {
                        entry["status"] = 1;
                        entry["msg"] = error;
                    }
                }
                entries.Add(entry);
                reply["response"]["status"] = entry["status"];
                reply["response"]["msg"] = entry["msg"];
                if ((int)entry["status"] != 0)
                {
                    break;
                }
            }
            if (session != null)
            {
                reply["response"]["data"] = Url + "view/" + session.Id;
            }
            return reply;
        }

        /// <summary>
        /// Runs one function of a started session, fills the entry's msg and data, and returns an
        /// error message, or null on success.
        /// </summary>
        private string Run(Session session, string name, JObject args, JObject entry)
        {
            switch (name)
            {
                case "S3D.model.set":
                case "S3D.design.member.check":
                    var text = args["s3d_model"];
                    try
                    {
                        session.Model = text is JObject given ? (JObject)given.DeepClone() : JObject.Parse((string)text ?? "");
                    }
                    catch (JsonException)
                    {
                        return "s3d_model is not a JSON model.";
                    }
                    var settings = session.Model["settings"] as JObject;
                    if (settings?["vertical_axis"] != null)
                    {
                        settings["vertical_axis"] = settings["vertical_axis"].ToString().ToUpperInvariant();
                    }
                    session.Model["meshed_plates"] = new JObject();
                    session.Results = null;
                    if (name == "S3D.model.set")
                    {
                        entry["msg"] = "Model set.";
                        entry["data"] = new JObject { ["nodes"] = Items(session.Model, "nodes").Count(), ["members"] = Items(session.Model, "members").Count(), ["plates"] = Items(session.Model, "plates").Count() };
                        return null;
                    }
                    return Design(session, (string)args["design_code"], entry);
                case "S3D.model.mesh":
                    if (session.Model == null)
                    {
                        return "No model: S3D.model.set must come first.";
                    }
                    int.TryParse((string)args["granularity"], out int granularity);
                    entry["msg"] = Mesh(session.Model, Math.Max(granularity, 1));
                    entry["data"] = new JObject { ["meshed_plates"] = Items(session.Model, "meshed_plates").Count() };
                    return null;
                case "S3D.model.solve":
                    if ((string)args["force_plate_mesh"] == "true" && session.Model != null && !Items(session.Model, "meshed_plates").Any())
                    {
                        Mesh(session.Model, 1);
                    }
                    string error = Solve(session);
                    if (error == null)
                    {
                        entry["msg"] = "Stand-in solve: no analysis was run; reactions share the applied load equally, other results are 0.";
                        entry["data"] = session.Results;
                    }
                    return error;
                case "S3D.model.get":
                    if (session.Model == null)
                    {
                        return "No model: S3D.model.set must come first.";
                    }
                    entry["msg"] = "Model returned.";
                    entry["data"] = session.Model;
                    return null;
                case "S3D.results.getAnalysisReport":
                    if (session.Results == null)
                    {
                        return "No results: S3D.model.solve must come first.";
                    }
                    string job = string.IsNullOrEmpty((string)args["job_name"]) ? "report" : (string)args["job_name"];
                    session.Reports[job] = AnalysisReport(session, job, (string)args["load_combinations"]);
                    string link = Url + "reports/" + session.Id + "/" + Uri.EscapeDataString(job);
                    entry["msg"] = "Report created.";
                    entry["data"] = new JObject { ["view_link"] = Url + "view/" + session.Id, ["download_link"] = link + ".pdf", ["html_download_link"] = link + ".html" };
                    return null;
                default:
                    return "Unknown function " + name;
            }
        }

        private static IEnumerable<JProperty> Items(JObject model, string key)
        {
            return (model[key] as JObject)?.Properties() ?? Enumerable.Empty<JProperty>();
        }

        private static double Number(JToken token)
        {
            double.TryParse(token?.ToString(), NumberStyles.Float, CultureInfo.InvariantCulture, out double value);
            return value;
        }

        private static string[] PlateNodes(JProperty plate)
        {
            return (plate.Value["nodes"]?.ToString() ?? "").Split(new[] { ',' }, StringSplitOptions.RemoveEmptyEntries).Select(n => n.Trim()).ToArray();
        }

        /// <summary>
        /// Splits every 4-node plate into n x n quads by bilinear interpolation of its corners;
        /// nodes on shared edges are reused. Plates of any other node count stay unmeshed.
        /// </summary>
        private static string Mesh(JObject model, int n)
        {
            if (!(model["nodes"] is JObject))
            {
                model["nodes"] = new JObject();
            }
            var nodes = (JObject)model["nodes"];
            var meshed = new JObject();
            model["meshed_plates"] = meshed;
            int nextNode = nodes.Properties().Select(p => int.TryParse(p.Name, out int id) ? id : 0).DefaultIfEmpty(0).Max() + 1;
            int skipped = 0;
            foreach (var plate in Items(model, "plates"))
            {
                var corners = PlateNodes(plate).Select(id => nodes[id]).ToArray();
                if (corners.Length != 4 || corners.Any(c => c == null))
                {
                    skipped++;
                    continue;
                }
                var grid = new string[n + 1, n + 1];
                for (int i = 0; i <= n; i++)
                {
                    for (int j = 0; j <= n; j++)
                    {
                        double u = (double)i / n, v = (double)j / n;
                        var xyz = new[] { "x", "y", "z" }.Select(k => (1 - u) * (1 - v) * Number(corners[0][k]) + u * (1 - v) * Number(corners[1][k])
                            + u * v * Number(corners[2][k]) + (1 - u) * v * Number(corners[3][k])).ToArray();
                        var same = nodes.Properties().FirstOrDefault(p => Math.Abs(Number(p.Value["x"]) - xyz[0]) < 1e-6
                            && Math.Abs(Number(p.Value["y"]) - xyz[1]) < 1e-6 && Math.Abs(Number(p.Value["z"]) - xyz[2]) < 1e-6);
                        if (same == null)
                        {
                            same = new JProperty((nextNode++).ToString(), new JObject { ["x"] = xyz[0], ["y"] = xyz[1], ["z"] = xyz[2] });
                            nodes.Add(same);
                        }
                        grid[i, j] = same.Name;
                    }
                }
                for (int j = 0; j < n; j++)
                {
                    for (int i = 0; i < n; i++)
                    {
                        meshed[(meshed.Count + 1).ToString()] = new JObject
                        {
                            ["parent_plate"] = int.Parse(plate.Name),
                            ["node_A"] = int.Parse(grid[i, j]),
                            ["node_B"] = int.Parse(grid[i + 1, j]),
                            ["node_C"] = int.Parse(grid[i + 1, j + 1]),
                            ["node_D"] = int.Parse(grid[i, j + 1])
                        };
                    }
                }
            }
            return "Meshed into " + meshed.Count + " plates" + (skipped > 0 ? "; " + skipped + " plates without 4 nodes left unmeshed." : ".");
        }

        /// <summary>
        /// Checks that every member and plate names existing nodes, then builds the results of
        /// every load case (see the top of this file: no analysis).
        /// </summary>
        private string Solve(Session session)
        {
            var model = session.Model;
            if (model == null)
            {
                return "No model: S3D.model.set must come first.";
            }
            var nodes = model["nodes"] as JObject ?? new JObject();
            foreach (var member in Items(model, "members"))
            {
                foreach (var end in new[] { "node_A", "node_B" })
                {
                    if (nodes[member.Value[end]?.ToString() ?? ""] == null)
                    {
                        return "Solve failed: member " + member.Name + " names node " + member.Value[end] + ", which is not in the model.";
                    }
                }
            }
            foreach (var plate in Items(model, "plates"))
            {
                var missing = PlateNodes(plate).FirstOrDefault(id => nodes[id] == null);
                if (missing != null)
                {
                    return "Solve failed: plate " + plate.Name + " names node " + missing + ", which is not in the model.";
                }
            }

            var loadCases = LoadKinds.SelectMany(kind => Items(model, kind)).Select(LoadGroup).Distinct().ToList();
            if (loadCases.Count == 0)
            {
                loadCases.Add("Default");
            }
            var supported = Items(model, "supports").Select(s => s.Value["node"]?.ToString()).Where(id => id != null && nodes[id] != null).Distinct().ToList();
            var members = Items(model, "members").Select(m => m.Name).ToList();
            var meshed = Items(model, "meshed_plates").Select(p => p.Name).ToList();

            session.Results = new JObject();
            for (int c = 0; c < loadCases.Count; c++)
            {
                var total = AppliedLoad(model, loadCases[c]);
                var reactions = new JObject();
                foreach (var node in supported)
                {
                    reactions[node] = new JObject(new[] { "Fx", "Fy", "Fz", "Mx", "My", "Mz" }.Select((k, i) => new JProperty(k, -total[i] / supported.Count)));
                }
                session.Results[(c + 1).ToString()] = new JObject
                {
                    ["name"] = loadCases[c],
                    ["type"] = "load_case",
                    ["reactions"] = reactions,
                    ["member_displacements"] = Quantities(MemberDisplacements, members, () => new JObject { ["0.0"] = 0, ["100.0"] = 0 }),
                    ["member_forces"] = Quantities(MemberForces, members, () => new JObject { ["0.0"] = 0, ["100.0"] = 0 }),
                    ["member_stresses"] = Quantities(MemberStresses, members, () => new JObject { ["0.0"] = 0, ["100.0"] = 0 }),
                    ["member_peak_results"] = new JObject(MemberPeaks.Select(q => new JProperty(q, new JObject { ["min"] = 0, ["max"] = 0 }))),
                    ["plate_minimums"] = Quantities(PlateMinMax, meshed, () => 0),
                    ["plate_maximums"] = Quantities(PlateMinMax, meshed, () => 0),
                    ["plate_displacements"] = Quantities(PlateDisplacements, meshed, () => new JArray(0, 0, 0, 0)),
                    ["plate_forces"] = Quantities(PlateForces, meshed, () => new JArray(0, 0, 0, 0)),
                    ["plate_stresses"] = Quantities(PlateStresses, meshed, () => new JArray(0, 0, 0, 0))
                };
            }
            return null;
        }

        private static JObject Quantities(string[] names, List<string> ids, Func<JToken> value)
        {
            return new JObject(names.Select(q => new JProperty(q, new JObject(ids.Select(id => new JProperty(id, value()))))));
        }

        private static string LoadGroup(JProperty load)
        {
            string group = load.Value["load_group"]?.ToString();
            return string.IsNullOrEmpty(group) ? "Default" : group;
        }

        /// <summary>
        /// The load case's total Fx, Fy, Fz, Mx, My, Mz: point loads and moments as given, line
        /// loads as mean magnitude x loaded length, pressures x plate area.
        /// </summary>
        private static double[] AppliedLoad(JObject model, string loadCase)
        {
            var total = new double[6];
            var nodes = model["nodes"] as JObject ?? new JObject();
            Func<JToken, double[]> point = id => new[] { "x", "y", "z" }.Select(k => Number(nodes[id?.ToString() ?? ""]?[k])).ToArray();
            foreach (var kind in new[] { "point_loads", "moments", "distributed_loads", "pressures" })
            {
                foreach (var load in Items(model, kind).Where(l => LoadGroup(l) == loadCase).Select(l => l.Value))
                {
                    double factor = 1;
                    string suffix = "";
                    if (kind == "distributed_loads")
                    {
                        var member = model["members"]?[load["member"]?.ToString() ?? ""];
                        var a = point(member?["node_A"]);
                        var b = point(member?["node_B"]);
                        double length = Math.Sqrt(a.Zip(b, (p, q) => (q - p) * (q - p)).Sum());
                        factor = length * (Number(load["position_B"]) - Number(load["position_A"])) / 100;
                        suffix = "_A";
                    }
                    else if (kind == "pressures")
                    {
                        var plate = Items(model, "plates").FirstOrDefault(p => p.Name == load["plate_id"]?.ToString());
                        factor = plate == null ? 0 : Area(PlateNodes(plate).Select(id => point(id)).ToList());
                    }
                    int offset = kind == "moments" ? 3 : 0;
                    for (int i = 0; i < 3; i++)
                    {
                        string key = "xyz"[i] + "_mag";
                        double magnitude = suffix == "" ? Number(load[key]) : (Number(load[key + "_A"]) + Number(load[key + "_B"])) / 2;
                        total[offset + i] += magnitude * factor;
                    }
                }
            }
            return total;
        }

        /// <summary>
        /// The area of a plane polygon: half the length of the sum of its edge cross products.
        /// </summary>
        private static double Area(List<double[]> corners)
        {
            var sum = new double[3];
            for (int i = 0; i < corners.Count; i++)
            {
                var p = corners[i];
                var q = corners[(i + 1) % corners.Count];
                sum[0] += p[1] * q[2] - p[2] * q[1];
                sum[1] += p[2] * q[0] - p[0] * q[2];
                sum[2] += p[0] * q[1] - p[1] * q[0];
            }
            return Math.Sqrt(sum.Sum(s => s * s)) / 2;
        }

        /// <summary>
        /// Solves the given model and returns the design object: ratios of 0 for every member, the
        /// check object second and the member report links sixth, as the add-in reads them.
        /// </summary>
        private string Design(Session session, string designCode, JObject entry)
        {
            if (string.IsNullOrEmpty(designCode))
            {
                return "No design code given.";
            }
            string error = Solve(session);
            if (error != null)
            {
                return error;
            }
            var members = Items(session.Model, "members").Select(m => m.Name).ToList();
            var reports = new JObject();
            foreach (var member in members)
            {
                session.Reports["member_" + member] = new List<string> { "Member " + member + " design check (" + designCode + ")", StandInNote }
                    .Concat(DesignChecks.Select(check => check + ": 0")).ToList();
                reports[member] = new JObject { ["pdf_download_link"] = Url + "reports/" + session.Id + "/member_" + member + ".pdf" };
            }
            entry["msg"] = "Stand-in design check: no design was run; every ratio is 0.";
            entry["data"] = new JObject
            {
                ["design_code"] = designCode,
                ["member_checks"] = Quantities(DesignChecks, members, () => 0),
                ["governing"] = new JObject(members.Select(m => new JProperty(m, DesignChecks[0]))),
                ["failed_members"] = new JArray(),
                ["passed_members"] = new JArray(members),
                ["reports"] = reports
            };
            return null;
        }

        private const string StandInNote = "Stand-in service: no analysis was run. Reactions share the applied load equally; other values are 0.";

        /// <summary>
        /// The report lines: the reactions of the first load_combinations load cases (all when it
        /// is not a number).
        /// </summary>
        private static List<string> AnalysisReport(Session session, string job, string loadCombinations)
        {
            var lines = new List<string> { "Analysis report " + job + " (session " + session.Id + ")", StandInNote };
            var cases = session.Results.Properties().Select(p => (JObject)p.Value);
            if (int.TryParse(loadCombinations, out int count))
            {
                cases = cases.Take(count);
            }
            foreach (var loadCase in cases)
            {
                lines.Add("Load case " + loadCase["name"]);
                foreach (var reaction in ((JObject)loadCase["reactions"]).Properties())
                {
                    lines.Add("  Node " + reaction.Name + ": " + string.Join(", ", ((JObject)reaction.Value).Properties()
                        .Select(p => p.Name + " " + ((double)p.Value).ToString("0.###", CultureInfo.InvariantCulture))));
                }
            }
            return lines;
        }

        /// <summary>
        /// GET view/<session> shows the session's model counts and reports; GET
        /// reports/<session>/<name>.pdf|.html serves a report made by the API calls.
        /// </summary>
        private void ServeReport(HttpListenerContext context)
        {
            var parts = context.Request.Url.AbsolutePath.Trim('/').Split('/').Select(Uri.UnescapeDataString).ToArray();
            Session session = null;
            List<string> lines = null;
            string extension = "";
            if (parts.Length == 2 && parts[0] == "view" && sessions.TryGetValue(parts[1], out session))
            {
                lines = new List<string> { "Session " + session.Id, StandInNote };
                if (session.Model != null)
                {
                    lines.Add(string.Join(", ", new[] { "nodes", "members", "plates", "meshed_plates" }.Select(k => Items(session.Model, k).Count() + " " + k)));
                }
                lines.AddRange(session.Reports.Keys.Select(name => "Report: " + Url + "reports/" + session.Id + "/" + Uri.EscapeDataString(name) + ".html"));
            }
            else if (parts.Length == 3 && parts[0] == "reports" && sessions.TryGetValue(parts[1], out session))
            {
                extension = Path.GetExtension(parts[2]);
                session.Reports.TryGetValue(Path.GetFileNameWithoutExtension(parts[2]), out lines);
            }
            if (lines == null)
            {
                Reply(context, 404, "text/plain", Encoding.UTF8.GetBytes("Not found"));
            }
            else if (extension == ".pdf")
            {
                Reply(context, 200, "application/pdf", Pdf(lines));
            }
            else
            {
                string html = "<html><body><pre>" + WebUtility.HtmlEncode(string.Join("\n", lines)) + "</pre></body></html>";
                Reply(context, 200, "text/html; charset=utf-8", Encoding.UTF8.GetBytes(html));
            }
        }

        /// <summary>
        /// A one-page PDF of the lines in Helvetica (lines past the page foot are left out).
        /// </summary>
        private static byte[] Pdf(List<string> lines)
        {
            var text = new StringBuilder("BT /F1 9 Tf 40 800 Td 12 TL\n");
            foreach (var line in lines.Take(64))
            {
                text.Append("(" + line.Replace("\\", "\\\\").Replace("(", "\\(").Replace(")", "\\)") + ") '\n");
            }
            text.Append("ET");
            var objects = new[]
            {
                "<< /Type /Catalog /Pages 2 0 R >>",
                "<< /Type /Pages /Kids [3 0 R] /Count 1 >>",
                "<< /Type /Page /Parent 2 0 R /MediaBox [0 0 595 842] /Resources << /Font << /F1 4 0 R >> >> /Contents 5 0 R >>",
                "<< /Type /Font /Subtype /Type1 /BaseFont /Helvetica >>",
                "<< /Length " + Encoding.ASCII.GetByteCount(text.ToString()) + " >>\nstream\n" + text + "\nendstream"
            };
            var pdf = new StringBuilder("%PDF-1.4\n");
            var offsets = new List<int>();
            for (int i = 0; i < objects.Length; i++)
            {
                offsets.Add(pdf.Length);
                pdf.Append(i + 1).Append(" 0 obj\n").Append(objects[i]).Append("\nendobj\n");
            }
            int xref = pdf.Length;
            pdf.Append("xref\n0 ").Append(objects.Length + 1).Append("\n0000000000 65535 f \n");
            offsets.ForEach(o => pdf.Append(o.ToString("D10")).Append(" 00000 n \n"));
            pdf.Append("trailer\n<< /Size ").Append(objects.Length + 1).Append(" /Root 1 0 R >>\nstartxref\n").Append(xref).Append("\n%%EOF\n");
            return Encoding.ASCII.GetBytes(pdf.ToString());
        }
    }
}
