using System;
using System.Windows.Forms;

namespace Torsario.Age3XRecRenamer.View
{
    internal static class Program
    {
        // Opens the Rename dialog on the recorded game named on the command line, or on none.
        [STAThread]
        private static void Main(string[] args)
        {
            Application.EnableVisualStyles();
            using (Rename rename = new Rename(args.Length > 0 ? args[0] : ""))
            {
                // The Close button closes the form through DialogResult.Cancel, which only a
                // modal form obeys.
                rename.ShowDialog();
            }
        }
    }
}
