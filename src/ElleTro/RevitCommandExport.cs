using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Autodesk.Revit.Attributes;
using Autodesk.Revit.DB;
using Autodesk.Revit.DB.Structure;
using Autodesk.Revit.UI;
using ElleTro.Extensions;
using ElleTro.Services;
using Newtonsoft.Json;
using NorteTec.Forms;
using NorteTec.Models;
using NorteTec.Services;
using NorteTec.Util;
using SkyCivAPI.Models;
using Material = SkyCivAPI.Models.Material;

namespace ElleTro
{
    [Transaction(TransactionMode.Manual)]
    [Regeneration(RegenerationOption.Manual)]
    public class RevitCommandExport : IExternalCommand
    {
        /// <summary>
        /// "METRIC" or "IMPERIAL", taken from the document's units before any converter runs.
        /// </summary>
        public static string unit_system;

        public Result Execute(ExternalCommandData commandData, ref string message, ElementSet elements)
        {
            try
            {
                var settings = RevitApp.box_settings;
                var client = SkyCivLocalClient.Create();
                var model = BuildModel(commandData.Application.ActiveUIDocument.Document);
                var functions = new List<Function>
                {
                    new Function("S3D.session.start", new Dictionary<string, string> { { "keep_open", "true" } }),
                    new Function("S3D.model.set", new Dictionary<string, string> { { "s3d_model", JsonConvert.SerializeObject(model) } })
                };
                if (settings.run_solver)
                {
                    functions.Add(new Function("S3D.model.solve", new Dictionary<string, string>
                    {
                        { "analysis_type", "linear" }, { "repair_model", settings.repair_model ? "true" : "false" }, { "format", "json" }
                    }));
                }
                var request = client.GenerateRequestObject(MakeInputData(model), functions);
                return HandleReply(Task.Run(() => client.PostModel(request, settings.timeOut)).Result);
            }
            catch (Exception ex)
            {
                PromptService.ShowErrorToUser("Export", ex);
                return Result.Failed;
            }
        }

        /// <summary>
        /// The document as an S3D model, in the units of the document's unit system. Walls, floors
        /// and loads are left out when the settings say so.
        /// </summary>
        public static SkyCivModelObject BuildModel(Document doc)
        {
            unit_system = doc.DisplayUnitSystem == UnitSystem.Metric ? "METRIC" : "IMPERIAL";
            var settings = RevitApp.box_settings;
            var model = SkyCivLocalClient.Create().GenerateNewBlankModel(doc.Title, unit_system);
            double unit_factor = unit_system == "METRIC" ? BaseUtil.GetConversionUnit("Meters", "from") : 1;

            var nodes = new List<Node>();
            var members = new List<Member>();
            var materials = new Dictionary<ElementId, Material>();
            var sections = new Dictionary<string, Section>();
            var manager = AnalyticalToPhysicalAssociationManager.GetAnalyticalToPhysicalAssociationManager(doc);
            var analyticalMembers = BaseUtil.GetAnalyticalMembers(doc);
            foreach (var analyticalMember in analyticalMembers)
            {
                var start = analyticalMember.GetCurve().GetEndPoint(0);
                var end = analyticalMember.GetCurve().GetEndPoint(1);
                var member = new Member { Index = members.Count + 1 };
                member.NodeA = RevitExtensions.findID(start.X, start.Y, start.Z, nodes);
                member.NodeB = RevitExtensions.findID(end.X, end.Y, end.Z, nodes);
                if (doc.GetElement(manager.GetAssociatedElementId(analyticalMember.Id)) is FamilyInstance fi)
                {
                    var converted = fi.ToSections(doc, sections.Count + 1, materials);
                    if (converted != null)
                    {
                        var section = converted.Value;
                        if (sections.TryGetValue(section.Key, out Section existing))
                        {
                            section = new KeyValuePair<string, Section>(section.Key, existing);
                        }
                        else
                        {
                            sections.Add(section.Key, section.Value);
                        }
                        member.SectionId = section.Value.Index;
                        double ay = 0, by = 0, ax = 0, bx = 0, az = 0, bz = 0;
                        OffsetUtil.ExtractOffsets(unit_factor, fi, ref section, fi.StructuralType, ref ay, ref by, ref ax, ref bx, ref az, ref bz);
                        member.Offset_Ax = ax;
                        member.Offset_Ay = ay;
                        member.Offset_Az = az;
                        member.Offset_Bx = bx;
                        member.Offset_By = by;
                        member.Offset_Bz = bz;
                    }
                }
                members.Add(member);
            }
            analyticalMembers.ToMemberReleases(nodes, members);

            foreach (BoundaryConditions bc in new FilteredElementCollector(doc).OfClass(typeof(BoundaryConditions)))
            {
                foreach (var support in bc.ToSupports(nodes) ?? Enumerable.Empty<Support>())
                {
                    model.Supports.Add((model.Supports.Count + 1).ToString(), support);
                }
            }

            var plates = new List<KeyValuePair<string, Plate>>();
            var hosts = new FilteredElementCollector(doc).Where(e => (settings.inc_wl && e is Wall) || (settings.inc_fl && e is Floor)).ToList();
            foreach (var host in hosts)
            {
                var plate = host.ToPlate(nodes, materials, doc, plates.Count + 1);
                if (plate != null)
                {
                    plates.Add(plate.Value);
                }
            }

            if (settings.inc_loads)
            {
                foreach (PointLoad load in new FilteredElementCollector(doc).OfClass(typeof(PointLoad)))
                {
                    var pl = load.ToPL(nodes, doc, model.PointLoads.Count + 1).Value;
                    model.PointLoads.Add(pl.Key, pl.Value);
                    var moment = load.ToMoment(nodes, doc, model.Moments.Count + 1).Value;
                    if (moment.Value != null)
                    {
                        model.Moments.Add(moment.Key, moment.Value);
                    }
                }
                foreach (LineLoad load in new FilteredElementCollector(doc).OfClass(typeof(LineLoad)))
                {
                    foreach (var dl in load.ToDL(nodes, members, doc, model.DistributedLoads.Count + 1, materials))
                    {
                        model.DistributedLoads.Add(dl.Key, dl.Value);
                    }
                }
                foreach (AreaLoad load in new FilteredElementCollector(doc).OfClass(typeof(AreaLoad)))
                {
                    var pressure = load.ToPlatePressure(nodes, materials, doc, model.Pressures.Count + 1, plates).Value;
                    model.Pressures.Add(pressure.Key, pressure.Value);
                }
                foreach (var selfWeight in RevitExtensions.GetSelfWeights(doc))
                {
                    model.SelfWeight.Add(selfWeight.Key.ToString(), selfWeight.Value);
                }
            }

            model.Nodes = nodes.ToDictionary(n => n.Index.ToString());
            model.Members = members.ToDictionary(m => m.Index.ToString());
            model.Sections = sections.Values.ToDictionary(s => s.Index.ToString());
            model.Materials = materials.Values.ToDictionary(m => m.Index.ToString());
            model.Plates = plates.ToDictionary(p => p.Key, p => p.Value);
            return model;
        }

        /// <summary>
        /// The request input for the model: the credentials from the settings and the session of
        /// the last reply.
        /// </summary>
        public static APIInputData MakeInputData(SkyCivModelObject model)
        {
            return new APIInputData
            {
                UserName = RevitApp.box_settings.username,
                Key = RevitApp.box_settings.token_ID,
                Source = "revit",
                SessionId = SessionContext.lastSessionId,
                ModelObject = model,
                PlatesIncluded = model.Plates.Count > 0
            };
        }

        /// <summary>
        /// Keeps the reply's session, opens the model's link when the settings say so, and shows
        /// the export error form when the post failed.
        /// </summary>
        public static Result HandleReply(SkyCivAPIResponse response)
        {
            SessionContext.lastSessionId = response.LastSessionId;
            if (response.Status == "0")
            {
                if (RevitApp.box_settings.launch_seldeza)
                {
                    PromptService.OpenTheLink(response.ResponseData);
                }
                return Result.Succeeded;
            }
            new S3DExportErrorForm(response.Msg).ShowDialog();
            return Result.Failed;
        }
    }
}
