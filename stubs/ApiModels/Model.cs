// Small working replacement for the web API's model library (SkyCivAPI.Models): the parts of the S3D
// model that the export builds. JSON names are those of the keyed model the reading side expects
// (nodes.{id}.x, members.{id}.node_A, ...); each object's index is its key in the model, so it is not
// written inside the object.
using System.Collections.Generic;
using Newtonsoft.Json;

namespace SkyCivAPI.Models
{
    /// <summary>
    /// The root keeps one dictionary per collection, keyed by text, and its settings start with no
    /// units or vertical axis until they are set. Objects refer to one another by integer index: a
    /// member names two nodes and a section, a section and a plate name a material, supports, point
    /// loads and moments name a node, distributed loads name a member and pressures name a plate.
    /// APIUnits fills all six unit names from one system string, so any value other than "metric",
    /// null included, gives the imperial set. Index, a plate's Kind and a node's name stay out of
    /// the JSON.
    /// </summary>
    public class SkyCivModelObject
    {
        public string projectName { get; set; }

        [JsonProperty("settings")]
        public ModelSettings Settings { get; set; } = new ModelSettings();

        [JsonProperty("nodes")]
        public Dictionary<string, Node> Nodes { get; set; } = new Dictionary<string, Node>();

        [JsonProperty("members")]
        public Dictionary<string, Member> Members { get; set; } = new Dictionary<string, Member>();

        [JsonProperty("sections")]
        public Dictionary<string, Section> Sections { get; set; } = new Dictionary<string, Section>();

        [JsonProperty("materials")]
        public Dictionary<string, Material> Materials { get; set; } = new Dictionary<string, Material>();

        [JsonProperty("supports")]
        public Dictionary<string, Support> Supports { get; set; } = new Dictionary<string, Support>();

        [JsonProperty("plates")]
        public Dictionary<string, Plate> Plates { get; set; } = new Dictionary<string, Plate>();

        [JsonProperty("point_loads")]
        public Dictionary<string, PL> PointLoads { get; set; } = new Dictionary<string, PL>();

        [JsonProperty("moments")]
        public Dictionary<string, Moment> Moments { get; set; } = new Dictionary<string, Moment>();

        [JsonProperty("distributed_loads")]
        public Dictionary<string, DL> DistributedLoads { get; set; } = new Dictionary<string, DL>();

        [JsonProperty("pressures")]
        public Dictionary<string, PlatePressure> Pressures { get; set; } = new Dictionary<string, PlatePressure>();

        [JsonProperty("self_weight")]
        public Dictionary<string, SelfWeight> SelfWeight { get; set; } = new Dictionary<string, SelfWeight>();
    }

    public class ModelSettings
    {
        [JsonProperty("units")]
        public APIUnits Units { get; set; }

        [JsonProperty("vertical_axis")]
        public string VerticalAxis { get; set; }
    }

    /// <summary>
    /// The units of a model in the given system: the ones the export converts to ("metric" or "imperial").
    /// </summary>
    public class APIUnits
    {
        public APIUnits(string system)
        {
            bool metric = system == "metric";
            Length = metric ? "m" : "ft";
            SectionLength = metric ? "mm" : "in";
            MaterialStrength = metric ? "MPa" : "ksi";
            Force = metric ? "kN" : "kip";
            Moment = metric ? "kN-m" : "kip-ft";
            Pressure = metric ? "MPa" : "ksf";
        }

        [JsonProperty("length")]
        public string Length { get; set; }

        [JsonProperty("section_length")]
        public string SectionLength { get; set; }

        [JsonProperty("material_strength")]
        public string MaterialStrength { get; set; }

        [JsonProperty("force")]
        public string Force { get; set; }

        [JsonProperty("moment")]
        public string Moment { get; set; }

        [JsonProperty("pressure")]
        public string Pressure { get; set; }
    }

    public class Node
    {
        public Node(int index, double x, double y, double z)
        {
            Index = index;
            X = x;
            Y = y;
            Z = z;
        }

        [JsonIgnore]
        public int Index { get; set; }

        [JsonIgnore]
        public string name => Index.ToString();

        [JsonProperty("x")]
        public double X { get; set; }

        [JsonProperty("y")]
        public double Y { get; set; }

        [JsonProperty("z")]
        public double Z { get; set; }
    }

    public class Member
    {
        [JsonIgnore]
        public int Index { get; set; }

        [JsonProperty("node_A")]
        public int NodeA { get; set; }

        [JsonProperty("node_B")]
        public int NodeB { get; set; }

        [JsonProperty("section_id")]
        public int SectionId { get; set; }

        [JsonProperty("fixity_A")]
        public string FixityA { get; set; }

        [JsonProperty("fixity_B")]
        public string FixityB { get; set; }

        [JsonProperty("offset_Ax")]
        public double Offset_Ax { get; set; }

        [JsonProperty("offset_Ay")]
        public double Offset_Ay { get; set; }

        [JsonProperty("offset_Az")]
        public double Offset_Az { get; set; }

        [JsonProperty("offset_Bx")]
        public double Offset_Bx { get; set; }

        [JsonProperty("offset_By")]
        public double Offset_By { get; set; }

        [JsonProperty("offset_Bz")]
        public double Offset_Bz { get; set; }
    }

    public class Section
    {
        public Section(int index, string name)
        {
            Index = index;
            Name = name;
        }

        [JsonIgnore]
        public int Index { get; set; }

        [JsonProperty("name")]
        public string Name { get; set; }

        [JsonProperty("material_id")]
        public int MaterialId { get; set; }

        [JsonProperty("area")]
        public double Area { get; set; }

        [JsonProperty("Iy")]
        public double Iy { get; set; }

        [JsonProperty("Iz")]
        public double Iz { get; set; }

        [JsonProperty("J")]
        public double J { get; set; }

        [JsonProperty("section_sub_item")]
        public SectionSubItem SectionSubItem { get; set; }

        [JsonProperty("load_section")]
        public string LoadSection { get; set; }
    }

    public class SectionSubItem
    {
        [JsonProperty("selection")]
        public Dictionary<string, string> selection { get; set; }

        [JsonProperty("dimensions")]
        public Dictionary<string, double> Dimensions { get; set; }

        [JsonProperty("shape")]
        public string Shape { get; set; }
    }

    public class SectionProperties
    {
        public double Iy { get; set; }
        public double Iz { get; set; }
        public double J { get; set; }
        public double Area { get; set; }
        public string shape { get; set; }
    }

    public class Material
    {
        public Material(int index, string name)
        {
            Index = index;
            Name = name;
        }

        [JsonIgnore]
        public int Index { get; set; }

        [JsonProperty("name")]
        public string Name { get; set; }

        [JsonProperty("class")]
        public string Class { get; set; }

        [JsonProperty("elasticity_modulus")]
        public double Elasticity_modulus { get; set; }

        [JsonProperty("poissons_ratio")]
        public double Poissons_ratio { get; set; }

        [JsonProperty("yield_strength")]
        public double YieldStrength { get; set; }

        [JsonProperty("ultimate_strength")]
        public double UltimateStrength { get; set; }

        // A field: MaterialUtil parses straight into it with an out argument.
        [JsonProperty("density")]
        public double Density;
    }

    public class Support
    {
        public Support(int id, int nodeIndex, string restraintCode, double tx, double ty, double tz, double rx, double ry, double rz)
        {
            Index = id;
            Node = nodeIndex;
            RestraintCode = restraintCode;
            Tx = tx;
            Ty = ty;
            Tz = tz;
            Rx = rx;
            Ry = ry;
            Rz = rz;
        }

        [JsonIgnore]
        public int Index { get; set; }

        [JsonProperty("node")]
        public int Node { get; set; }

        [JsonProperty("restraint_code")]
        public string RestraintCode { get; set; }

        [JsonProperty("tx")]
        public double Tx { get; set; }

        [JsonProperty("ty")]
        public double Ty { get; set; }

        [JsonProperty("tz")]
        public double Tz { get; set; }

        [JsonProperty("rx")]
        public double Rx { get; set; }

        [JsonProperty("ry")]
        public double Ry { get; set; }

        [JsonProperty("rz")]
        public double Rz { get; set; }
    }

    public class PL
    {
        public PL(int index)
        {
            Index = index;
        }

        [JsonIgnore]
        public int Index { get; set; }

        [JsonProperty("node")]
        public int Node { get; set; }

        [JsonProperty("x_mag")]
        public double X_mag { get; set; }

        [JsonProperty("y_mag")]
        public double Y_mag { get; set; }

        [JsonProperty("z_mag")]
        public double Z_mag { get; set; }
    }

    public class Moment
    {
        public Moment(int index)
        {
            Index = index;
        }

        [JsonIgnore]
        public int Index { get; set; }

        [JsonProperty("node")]
        public int Node { get; set; }

        [JsonProperty("x_mag")]
        public double XMag { get; set; }

        [JsonProperty("y_mag")]
        public double YMag { get; set; }

        [JsonProperty("z_mag")]
        public double ZMag { get; set; }

        [JsonProperty("load_group")]
        public string LoadGroup { get; set; }
    }

    public class DL
    {
        public DL(int index)
        {
            Index = index;
        }

        [JsonIgnore]
        public int Index { get; set; }

        [JsonProperty("member")]
        public int Member { get; set; }

        [JsonProperty("position_A")]
        public double Position_A { get; set; }

        [JsonProperty("position_B")]
        public double Position_B { get; set; }

        [JsonProperty("x_mag_A")]
        public double X_mag_A { get; set; }

        [JsonProperty("y_mag_A")]
        public double Y_mag_A { get; set; }

        [JsonProperty("z_mag_A")]
        public double Z_mag_A { get; set; }

        [JsonProperty("x_mag_B")]
        public double X_mag_B { get; set; }

        [JsonProperty("y_mag_B")]
        public double Y_mag_B { get; set; }

        [JsonProperty("z_mag_B")]
        public double Z_mag_B { get; set; }

        [JsonProperty("load_group")]
        public string load_group { get; set; }

        [JsonProperty("axes")]
        public string Axes { get; set; }
    }

    public class Plate
    {
        /// <param name="kind">"wall" or "floor": the Revit element the plate comes from.</param>
        public Plate(int index, string kind)
        {
            Index = index;
            Kind = kind;
        }

        [JsonIgnore]
        public int Index { get; set; }

        [JsonIgnore]
        public string Kind { get; set; }

        [JsonProperty("nodes")]
        public string nodesStr { get; set; }

        [JsonProperty("material_id")]
        public int MaterialId { get; set; }

        [JsonProperty("thickness")]
        public double Thickness { get; set; }

        [JsonProperty("type")]
        public string Type { get; set; }

        [JsonProperty("holes")]
        public string[] Holes { get; set; }
    }

    public class PlatePressure
    {
        public PlatePressure(int index)
        {
            Index = index;
        }

        [JsonIgnore]
        public int Index { get; set; }

        [JsonProperty("plate_id")]
        public int PlateId { get; set; }

        [JsonProperty("x_mag")]
        public double XMag { get; set; }

        [JsonProperty("y_mag")]
        public double YMag { get; set; }

        [JsonProperty("z_mag")]
        public double ZMag { get; set; }

        [JsonProperty("load_group")]
        public string LoadGroup { get; set; }

        [JsonProperty("axes")]
        public string Axes { get; set; }
    }

    public class SelfWeight
    {
        public SelfWeight(int index, string name)
        {
            Index = index;
            Name = name;
        }

        [JsonIgnore]
        public int Index { get; set; }

        [JsonProperty("load_group")]
        public string Name { get; set; }
    }
}
