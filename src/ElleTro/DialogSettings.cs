/*
 * Public fields with default dialog values, which each new instance starts from.
 */
namespace ElleTro
{
    public class DialogSettings
    {
        public string username = "";
        public string token_ID = "";
        public bool launch_seldeza = true;
        /// <summary>
        /// Only run_solver and use_cont_memb start off; the other flags start on.
        /// </summary>
        public bool run_solver = false;
        public bool inc_fl = true;
        public bool inc_wl = true;
        public bool use_cont_memb = false;
        public bool inc_loads = true;
        /// <summary>
        /// A double kept with the member flags above.
        /// </summary>
        public double con_mem_tol = 0.001;
        public bool repair_model = true;
        //UI Settings
        public string filename = "Project 1";
        /// <summary>
        /// Written with forward slashes.
        /// </summary>
        public string filepath = "/Revit/";

        //Other
        public int timeOut = 7;//Minutes

    }
}
