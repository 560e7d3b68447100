/*
 * Carries a coloredRows integer array as an options object for data grids.
 */
namespace NorteTec.Models
{
    public class DataGridOptions
    {
        public int[] coloredRows { get; set; }
    }
}
