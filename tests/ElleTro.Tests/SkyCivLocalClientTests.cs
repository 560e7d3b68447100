/*
 * Runs the local SkyCiv client against an in-process analysis server and checks the replies it
 * builds. The fixture starts one server per test class on a free loopback port, and every test
 * shares it through the constructor, which points the client at its v3 endpoint. Each test builds
 * a request from the same three-member frame model, sometimes with a plate added, posts it, and
 * checks the status, message, session id and parsed result data. One test instead runs its own
 * HttpListener that answers with a failed session start, to check how that message reaches the
 * reply.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading.Tasks;
using AnalysisService;
using Newtonsoft.Json.Linq;
using NorteTec.Services;
using SkyCivAPI.Models;
using Xunit;

namespace ElleTro.Tests
{
    /// <summary>
    /// Owns the shared server for the test class: xUnit creates it once before the first test and
    /// disposes it after the last.
    /// </summary>
    public class AnalysisServiceFixture : IDisposable
    {
        public AnalysisServiceFixture()
        {
            // New threads default to the invariant culture, so numbers in the JSON are written and
            // read with '.' whatever the machine's culture is.
            CultureInfo.DefaultThreadCurrentCulture = CultureInfo.InvariantCulture;
            // Binding to port 0 lets the OS pick an unused port. The probe stops at once so the
            // server can take that port.
            var probe = new TcpListener(IPAddress.Loopback, 0);
            probe.Start();
            int port = ((IPEndPoint)probe.LocalEndpoint).Port;
            probe.Stop();
            Server = new AnalysisServer(port);
            Server.Start();
        }

        public AnalysisServer Server { get; }

        public void Dispose()
        {
            Server.Stop();
        }
    }

    public class SkyCivLocalClientTests : IClassFixture<AnalysisServiceFixture>
    {
        /// <summary>
        /// The model JSON is left without its closing brace so a test can append Plate before
        /// closing it. The two load groups, LC1 from the point load and LW1 from self weight, give
        /// the two result cases the tests expect.
        /// </summary>
        private const string Frame = @"{""settings"":{""units"":{""length"":""m"",""section_length"":""mm""},""vertical_axis"":""Z""},
            ""nodes"":{""1"":{""x"":0,""y"":0,""z"":0},""2"":{""x"":0,""y"":0,""z"":3},""3"":{""x"":4,""y"":0,""z"":3},""4"":{""x"":4,""y"":0,""z"":0}},
            ""members"":{""1"":{""node_A"":1,""node_B"":2,""section_id"":1},""2"":{""node_A"":2,""node_B"":3,""section_id"":1},""3"":{""node_A"":4,""node_B"":3,""section_id"":1}},
            ""supports"":{""1"":{""node"":1,""restraint_code"":""FFFFFF""},""2"":{""node"":4,""restraint_code"":""FFFRRR""}},
            ""point_loads"":{""1"":{""node"":3,""x_mag"":10,""y_mag"":0,""z_mag"":-20,""load_group"":""LC1""}},
            ""self_weight"":{""1"":{""load_group"":""LW1""}}";
        private const string Plate = @",""plates"":{""1"":{""nodes"":""1,2,3,4"",""thickness"":200}}";

        private readonly SkyCivLocalClient client;

        public SkyCivLocalClientTests(AnalysisServiceFixture fixture)
        {
            client = new SkyCivLocalClient(fixture.Server.Url + "v3");
        }

        /// <summary>
        /// PlatesIncluded follows whether the model text mentions plates, so passing Frame plus
        /// Plate turns plate handling on.
        /// </summary>
        private static APIInputData Input(string model, string key = "k", string sessionId = null)
        {
            return new APIInputData
            {
                UserName = "u", Key = key, Source = "revit", SessionId = sessionId, JsonModel = model, AnalysisType = "linear",
                JobName = "job", MeshGranularity = "2", MeshingMethod = "quad", NumberOfLC = "1", DesignCode = "AISC_360-16_LRFD",
                PlatesIncluded = model.Contains("plates")
            };
        }

        [Theory]
        [InlineData(true)]
        [InlineData(false)]
        public async Task AnalysisReplyHoldsTheSolveDataForTheWholeModel(bool withPlate)
        {
            var reply = await client.PostForAnalysis(client.GenerateAnalysisRequestObject(Input(Frame + (withPlate ? Plate : "") + "}")), 1);

            Assert.Equal("0", reply.Status);
            Assert.Null(reply.Msg);
            // Meshed plate ids come from the S3D.model.get entry, and every load case must key its
            // plate maximums by those same ids.
            var meshed = ((JObject)reply.RespJsonObject["functions"].Single(f => (string)f["function"] == "S3D.model.get")["data"]["meshed_plates"])
                .Properties().Select(p => p.Name).ToList();
            // With mesh granularity 2, the single plate is expected to come back as four meshed
            // plates; without a plate, none come back.
            Assert.Equal(withPlate ? 4 : 0, meshed.Count);
            var results = JObject.Parse(reply.ResponseData).Properties().Select(p => p.Value).ToList();
            Assert.Equal(new[] { "LC1", "LW1" }, results.Select(c => (string)c["name"]));
            foreach (var loadCase in results)
            {
                Assert.Equal(new[] { "1", "4" }, ((JObject)loadCase["reactions"]).Properties().Select(p => p.Name));
                Assert.Equal(new[] { "1", "2", "3" }, ((JObject)loadCase["member_forces"]["axial_force"]).Properties().Select(p => p.Name));
                Assert.Equal(meshed, ((JObject)loadCase["plate_maximums"]["force_x"]).Properties().Select(p => p.Name));
            }
            Assert.Equal(10.0, (double)results[0]["reactions"]["1"]["Fz"]);
        }

        [Fact]
        public async Task BrokenModelGivesTheSolveMessage()
        {
            // Member 3 now points at node 9, which no node entry defines, so the solve fails.
            string broken = Frame.Replace(@"""node_A"":4,""node_B"":3", @"""node_A"":4,""node_B"":9") + "}";

            var reply = await client.PostForAnalysis(client.GenerateAnalysisRequestObject(Input(broken)), 1);

            Assert.Equal("1", reply.Status);
            Assert.Equal("Solve failed: member 3 names node 9, which is not in the model.", reply.Msg);
            Assert.Null(reply.ResponseData);
        }

        [Fact]
        public async Task EmptyKeyGivesTheFailureReply()
        {
            // An empty key must fail authentication before any session opens, so no session id
            // comes back.
            var reply = await client.PostForAnalysis(client.GenerateAnalysisRequestObject(Input(Frame + "}", key: "")), 1);

            Assert.Equal("1", reply.Status);
            Assert.StartsWith("Authentication failed", reply.Msg);
            Assert.Null(reply.LastSessionId);
        }

        [Fact]
        public async Task FailedSessionStartGivesTheServiceMessage()
        {
            // Uses the same free-port probe as the fixture, here for a listener that this test
            // owns.
            var probe = new TcpListener(IPAddress.Loopback, 0);
            probe.Start();
            string url = "http://127.0.0.1:" + ((IPEndPoint)probe.LocalEndpoint).Port + "/";
            probe.Stop();
            using (var listener = new HttpListener())
            {
                listener.Prefixes.Add(url);
                listener.Start();
                var failed = Encoding.UTF8.GetBytes(@"{""response"":{""status"":1,""msg"":""Session limit reached.""},""functions"":[{""function"":""S3D.session.start"",""status"":1,""msg"":""Session limit reached.""}]}");
                var served = Task.Run(() =>
                {
                    // Answers exactly two requests, one for the analysis post and one for the
                    // design post, each with a failed session start.
                    for (int i = 0; i < 2; i++)
                    {
                        var context = listener.GetContext();
                        context.Response.OutputStream.Write(failed, 0, failed.Length);
                        context.Response.Close();
                    }
                });
                var failing = new SkyCivLocalClient(url);

                var analysis = await failing.PostForAnalysis(failing.GenerateAnalysisRequestObject(Input(Frame + "}")), 1);
                var design = await failing.PostForDesign(failing.GenerateDesignModelRequestObject(Input(Frame + "}")), 1);

                Assert.Equal("1:Session limit reached.", analysis.Status + ":" + analysis.Msg);
                Assert.Equal("1:Session limit reached.", design.Status + ":" + design.Msg);
                // Awaiting the serving task confirms that both requests reached it and surfaces
                // any exception it threw.
                await served;
            }
        }

        [Fact]
        public async Task DesignReplyIsReadFromTheCheckEntry()
        {
            var reply = await client.PostForDesign(client.GenerateDesignModelRequestObject(Input(Frame + "}")), 1);

            Assert.Equal("0", reply.Status);
            // For design, the message comes from the second function entry, and the checks are the
            // second property of the result data.
            Assert.Equal((string)reply.RespJsonObject["functions"][1]["msg"], reply.Msg);
            var checks = JObject.Parse(reply.ResponseData).Properties().ElementAt(1).Value;
            Assert.Equal(new[] { "1", "2", "3" }, ((JObject)checks["axial"]).Properties().Select(p => p.Name));
        }

        [Fact]
        public async Task SessionIdIsKeptAndReused()
        {
            // Opens a session with keep_open so its id can be passed to the next request, which
            // must get the same id back.
            var start = new List<Function> { new Function("S3D.session.start", new Dictionary<string, string> { { "keep_open", "true" } }) };
            var first = await client.PostModel(client.GenerateRequestObject(Input(Frame + "}"), start), 1);
            var second = await client.PostForAnalysis(client.GenerateAnalysisRequestObject(Input(Frame + "}", sessionId: first.LastSessionId)), 1);

            Assert.Equal("0", first.Status);
            Assert.EndsWith("/view/" + first.LastSessionId, first.ResponseData);
            Assert.False(string.IsNullOrEmpty(first.LastSessionId));
            Assert.Equal(first.LastSessionId, second.LastSessionId);
        }
    }
}
