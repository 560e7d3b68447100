/*
 * Declares a service class whose only member is an empty constructor.
 */
using Autodesk.Revit.DB;
using Newtonsoft.Json;
using NorteTec.Util;


namespace NorteTec.Services
{
    public class ModelValidatorService
    {
        public ModelValidatorService()
        {

        }


    }
}
