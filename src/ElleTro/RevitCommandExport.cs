using Autodesk.Revit.Attributes;
using Autodesk.Revit.DB;
using Autodesk.Revit.UI;
using ElleTro.Services;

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
            PromptService.ShowInformationToUser("This command is not available yet.");
            return Result.Failed;
        }
    }
}
