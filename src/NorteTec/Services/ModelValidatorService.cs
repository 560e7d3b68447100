using Autodesk.Revit.DB;
using Newtonsoft.Json;
using NorteTec.DBUtil;
using NorteTec.Util;
using NorteTec.Views;


namespace NorteTec.Services
{
    /// <summary>
    /// Has no members beyond the default constructor.
    /// </summary>
    public class ModelValidatorService
    {
        public ModelValidatorService()
        {

        }


    }
}
