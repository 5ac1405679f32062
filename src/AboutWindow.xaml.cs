/*
 * Shows the version string through a binding to this window, which is its own data context. It
 * opens the hyperlink's address with the system's default handler through Process.Start and marks
 * the event handled, so the window does not navigate itself.
 */
using System.Windows;
using System.Windows.Navigation;
using ImmerseLib.Util;
namespace ImmerseLib
{
    /// <summary>
    /// Interaction logic for AboutWindow.xaml
    /// </summary>
    public partial class AboutWindow : Window
    {
        public string VersionString
        {
            get { return Utils.VersionString; }
        }

        public AboutWindow()
        {
            InitializeComponent();
            this.DataContext = this;
        }

        private void aboutClose_Click(object sender, RoutedEventArgs e)
        {
            this.Close();
        }

        private void LinkRequestNavigate(object sender, RequestNavigateEventArgs e)
        {
            System.Diagnostics.Process.Start(new
                System.Diagnostics.ProcessStartInfo(e.Uri.AbsoluteUri));
            e.Handled = true;
        }
    }
}
