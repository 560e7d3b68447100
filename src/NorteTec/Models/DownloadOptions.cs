/*
 * Bundles named Windows Forms DataGridView grids with a download file name and a path string.
 */
using System.Collections.Generic;

namespace NorteTec.Models
{
    public class DownloadOptions
    {
        public Dictionary<string, System.Windows.Forms.DataGridView> dataGridViewDict { get; set; }
        public string downloadFileName { get; set; }
        public string path { get; set; }
    }
}
