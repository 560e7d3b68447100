namespace NorteTec.Services
{
    public partial class SkyCivToRevitService
    {
        /// <summary>
        /// "METRIC" or "IMPERIAL": the unit system of the model being merged.
        /// </summary>
        public static string unit_system;
    }
}
