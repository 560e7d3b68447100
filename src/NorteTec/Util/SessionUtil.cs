/*
 * Declares a class whose only member is an empty constructor.
 */
using Newtonsoft.Json;
using NorteTec.Models;

namespace NorteTec.Util
{
    public class SessionUtil
    {
        public SessionUtil()
        {

        }
    }
}
