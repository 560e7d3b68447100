using System.Linq;
using System.Windows.Forms;

namespace NorteTec.Forms
{
    /// <summary>
    /// Binds a result form's grids before it is shown. Mono's DataGridView throws when it sizes
    /// columns to their displayed cells while it binds (the new row lacks the added column's cell),
    /// so the grids bind (again when their handles are made) unsized and take their sizing mode back
    /// once their rows exist.
    /// </summary>
    internal static class GridBinding
    {
        public static void Bind(Form form)
        {
            var grids = Controls(form).OfType<DataGridView>().Select(g => new { Grid = g, Mode = g.AutoSizeColumnsMode }).ToList();
            grids.ForEach(g => g.Grid.AutoSizeColumnsMode = DataGridViewAutoSizeColumnsMode.None);
            form.BindingContext = new BindingContext();
            grids.ForEach(g => g.Grid.Handle.ToString());
            grids.ForEach(g => g.Grid.AutoSizeColumnsMode = g.Mode);
        }

        private static System.Collections.Generic.IEnumerable<Control> Controls(Control control)
        {
            return control.Controls.Cast<Control>().SelectMany(c => new[] { c }.Concat(Controls(c)));
        }
    }
}
