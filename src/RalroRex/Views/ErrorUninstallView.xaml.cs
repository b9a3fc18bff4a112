/*
 * Code-behind for a user control whose hyperlinks open their targets with the system's default
 * handler.
 */
using System.Diagnostics;
using System.Windows.Controls;
using System.Windows.Navigation;

namespace RalroRex.Views
{
    public partial class ErrorUninstallView : UserControl
    {
        public ErrorUninstallView()
        {
            InitializeComponent();
        }

        private void HyperlinkClicked(object sender, RequestNavigateEventArgs e)
        {
            // UseShellExecute lets the shell choose the program for the URI. Exceptions from
            // Process.Start are not caught here.
            Process.Start(new ProcessStartInfo(e.Uri.AbsoluteUri) { UseShellExecute = true });
            e.Handled = true;
        }
    }
}
