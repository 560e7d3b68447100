using System;
using System.Threading.Tasks;
using Autodesk.Revit.Attributes;
using Autodesk.Revit.DB;
using Autodesk.Revit.UI;
using ElleTro;
using ElleTro.Services;
using NorteTec.Forms;
using NorteTec.Models;
using NorteTec.Services;
using SkyCivAPI.Models;

namespace NorteTec.Commands.design
{
    [Transaction(TransactionMode.Manual)]
    [Regeneration(RegenerationOption.Manual)]
    public class DesignCodeCommand : IExternalCommand
    {
        /// <summary>
        /// Sends the model, built as Export builds it, for a member design check with the picked
        /// code; the design results go beside the saved model.
        /// </summary>
        public Result Execute(ExternalCommandData commandData, ref string message, ElementSet elements)
        {
            Document doc = commandData.Application.ActiveUIDocument.Document;
            // The results file is named after the saved model.
            if (string.IsNullOrEmpty(doc.PathName))
            {
                PromptService.ShowInformationToUser("Please save the model before running the design.");
                return Result.Cancelled;
            }
            var inputForm = new S3DDesignInputForm();
            inputForm.ShowDialog();
            // Apply only closes the form, so an unpicked code is the only sign of a cancel.
            if (string.IsNullOrEmpty(inputForm.designContext.DesignCode))
            {
                return Result.Cancelled;
            }
            try
            {
                APIInputData inputData = RevitCommandExport.MakeInputData(RevitCommandExport.BuildModel(doc));
                inputData.DesignCode = inputForm.designContext.DesignCode;
                SkyCivLocalClient client = SkyCivLocalClient.Create();
                SkyCivRequestObject request = client.GenerateDesignModelRequestObject(inputData);
                // Run on the thread pool: blocking on the task here could deadlock on the UI thread.
                SkyCivAPIResponse response = Task.Run(() => client.PostForDesign(request, RevitApp.box_settings.timeOut)).Result;
                SessionContext.lastSessionId = response.LastSessionId;
                if (response.Status == "0")
                {
                    DesignResultsFile.Write(doc.PathName, response);
                    return Result.Succeeded;
                }
                new S3DDesignErrorForm(response.Msg).ShowDialog();
            }
            catch (Exception ex)
            {
                PromptService.ShowErrorToUser("Design", ex.InnerException ?? ex);
            }
            return Result.Failed;
        }
    }
}
