/*
 * Carries a visualization type string and an optional load case string.
 */
namespace NorteTec.Models
{
    public class VisualizationContext
    {
        public VisualizationContext() { }

        public VisualizationContext(string visualizationType, string LoadCase)
        {
            this.visualizationType = visualizationType;
            this.LoadCase = LoadCase;
        }

        /// <summary>
        /// Stores the analysis type as the visualization type; LoadCase stays null.
        /// </summary>
        public VisualizationContext(string AnalysisType)
        {
            this.visualizationType = AnalysisType;
        }

        public string visualizationType { get; set; }

        public string LoadCase { get; set; }
    }
}
