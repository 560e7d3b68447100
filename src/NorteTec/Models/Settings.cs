/*
 * Holds analysis, display and solver options that Newtonsoft.Json writes and reads under the key
 * named in each JsonProperty attribute. The JSON names, not the C# names, therefore form the
 * contract. Every member except units is a public field with an initializer, so its default stays
 * in place when incoming JSON omits that key. Some number-like options are kept as strings and
 * travel as JSON strings. Others, such as decPlaces, solverTimeout and evalPoints, are JSON
 * integers.
 */
using Newtonsoft.Json;
using System.Collections.Generic;

namespace NorteTec.Models
{
    public class Settings
    {
        /// <summary>
        /// This is the only auto property and it has no initializer. If the JSON has no "units" key
        /// the dictionary stays null, so callers must check before indexing it.
        /// </summary>
        [JsonProperty("units")]
        public Dictionary<string, string> units { get; set; }

        // DEFAULT VALUES
        [JsonProperty("bucklingAnalysis")]
        public bool bucklingAnalysis = false;

        [JsonProperty("pDeltaAnalysis")]
        public bool pDeltaAnalysis = false;

        [JsonProperty("displayNodes")]
        public bool displayNodes = false;

        [JsonProperty("displayNodeLabel")]
        public bool displayNodeLabel = false;

        [JsonProperty("showElements")]
        public bool showElements = false;

        [JsonProperty("displayElementLabel")]
        public bool displayElementLabel = false;

        [JsonProperty("showPlates")]
        public bool showPlates = false;

        [JsonProperty("displayPlateLabel")]
        public bool displayPlateLabel = false;

        [JsonProperty("showPlateMesh")]
        public bool showPlateMesh = false;

        [JsonProperty("displayMeshLabels")]
        public bool displayMeshLabels = false;

        [JsonProperty("displayLoadLabel")]
        public bool displayLoadLabel = false;

        [JsonProperty("equivalent_area_loads")]
        public bool equivalent_area_loads = false;

        [JsonProperty("proportional_loads")]
        public bool proportional_loads = false;

        [JsonProperty("displaySupportLabel")]
        public bool displaySupportLabel = false;

        [JsonProperty("showSectionLegend")]
        public bool showSectionLegend = false;

        [JsonProperty("faintElements")]
        public bool faintElements = false;

        [JsonProperty("localAxes")]
        public bool localAxes = false;

        [JsonProperty("showOriginAxes")]
        public bool showOriginAxes = false;

        [JsonProperty("displayResultLabel")]
        public bool displayResultLabel = false;

        [JsonProperty("limit_settings_on")]
        public bool limit_settings_on = false;

        [JsonProperty("limit_state_isolation")]
        public bool limit_state_isolation = false;

        [JsonProperty("limit_settings_option")]
        public string limit_settings_option = "yield";

        /// <summary>
        /// "250" here and "200" in limit_custom_value are text, so they are serialized as JSON
        /// strings rather than numbers and must be parsed before any arithmetic.
        /// </summary>
        [JsonProperty("limit_deflection_span")]
        public string limit_deflection_span = "250";

        [JsonProperty("limit_custom_value")]
        public string limit_custom_value = "200";

        [JsonProperty("vertical_axis")]
        public string vertical_axis = "Y";

        [JsonProperty("bmdConvention")]
        public bool bmdConvention = false;

        /// <summary>
        /// A C# identifier cannot hold the hyphen in "projection-system", so the field swaps it for
        /// an underscore. The other hyphenated keys below are mapped the same way.
        /// </summary>
        [JsonProperty("projection-system")]
        public string projection_system = "orthographic";

        [JsonProperty("bucklingShape")]
        public bool bucklingShape = false;

        [JsonProperty("buckling_johnson")]
        public bool buckling_johnson = false;

        /// <summary>
        /// Defaults of 5 decimal places, a timeout of 90 and 4 evaluation points apply whenever the
        /// JSON leaves these keys out.
        /// </summary>
        [JsonProperty("decPlaces")]
        public int decPlaces = 5;

        [JsonProperty("solverTimeout")]
        public int solverTimeout = 90;

        [JsonProperty("evalPoints")]
        public int evalPoints = 4;

        [JsonProperty("generalRestraintCode")]
        public string generalRestraintCode = "RRRRRR";

        [JsonProperty("auto-stabilize-model")]
        public bool auto_stabilize_model = false;

        /// <summary>
        /// This key and the next differ only in the case of "pDelta". Both are written as separate
        /// JSON members, and each defaults to true.
        /// </summary>
        [JsonProperty("non-linear-pDelta-effect")]
        public bool non_linear_pDelta_effect = true;

        [JsonProperty("non-linear-pdelta-effect")]
        public bool non_linear_pdelta_effect = true;

        [JsonProperty("non-linear-shortening-effect")]
        public bool non_linear_shortening_effect = false;

        [JsonProperty("plate-stress-smoothing")]
        public bool plate_stress_smoothing = true;

        /// <summary>
        /// The tolerance "4" is kept as a string like the other numeric text options, so it is
        /// written as "4" in quotes.
        /// </summary>
        [JsonProperty("non-linear-tolerance")]
        public string non_linear_tolerance = "4";

        [JsonProperty("non-linear-theory")]
        public string non_linear_theory = "small";

        [JsonProperty("background_color")]
        public string background_color = "default";
    }
}
