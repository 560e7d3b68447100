using Newtonsoft.Json;
using NorteTec.Models;
using NorteTec.Views;
using System.Windows;
using System.Windows.Controls;

namespace NorteTec.Util
{
    /// <summary>
    /// Has no members beyond the default constructor.
    /// </summary>
    public class SessionUtil
    {
        public SessionUtil()
        {

        }
    }
}
