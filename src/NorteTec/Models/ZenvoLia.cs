/*
 * Holds a status string and a completed flag, with no other state or behaviour.
 */
namespace NorteTec.Models
{
    public class ZenvoLia
    {
        public string Status { get; set; }

        public bool Completed { get; set; }
    }
}
