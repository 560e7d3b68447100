/*
 * Holds one static session id string shared by all code in the application domain.
 */
namespace NorteTec.Models
{
    public class SessionContext
    {
        public static string lastSessionId { get; set; }
    }
}
