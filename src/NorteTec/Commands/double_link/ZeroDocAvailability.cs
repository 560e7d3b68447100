using Autodesk.Revit.UI;

namespace NorteTec.Commands.double_link
{
    /// <summary>
    /// Lets a command run with or without an open document.
    /// </summary>
    public class ZeroDocAvailability : IExternalCommandAvailability
    {
        public bool IsCommandAvailable(UIApplication applicationData, CategorySet selectedCategories)
        {
            return true;
        }
    }
}
