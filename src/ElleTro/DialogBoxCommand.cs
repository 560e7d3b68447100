/*
 * Revit external command that opens the settings form and reports success right away.
 */
using Autodesk.Revit.Attributes;
using Autodesk.Revit.DB;
using Autodesk.Revit.UI;

namespace ElleTro
{
    /// <summary>
    /// Manual mode means Revit opens no transaction here, so any model change needs its own.
    /// </summary>
    [Transaction(TransactionMode.Manual)]
    [Regeneration(RegenerationOption.Manual)]
    internal class DialogBoxCommand : IExternalCommand
    {
        public Result Execute(
          ExternalCommandData commandData,
          ref string message,
          Autodesk.Revit.DB.ElementSet elements)
        {
            ElleTro.Graphics.SettingsForm settingsForm = new ElleTro.Graphics.SettingsForm();
            // Show is modeless, so Execute returns before the user touches the form.
            settingsForm.Show();
            return Result.Succeeded;
        }
    }
}
