/*
 * Shows the logger's text under Details and, on Send, passes the log to Logger.SendLogToServer
 * before closing; Cancel closes without sending.
 */
using System.Windows;
using System.Windows.Controls;
using ImmerseLib.ViewModel;

using ImmerseLib.Util;

namespace ImmerseLib.View
{
    /// <summary>
    /// Interaction logic for CrashReport.xaml
    /// </summary>
    public partial class CrashReport : Window
    {
        public CrashReport()
        {
            InitializeComponent();
            reportTextBlock.Text = Logger.GetLogText();
        }

        private void SendButton_Click(object sender, RoutedEventArgs e)
        {
            Logger.SendLogToServer();
            this.Close();
        }

        private void CancelButton_Click(object sender, RoutedEventArgs e)
        {
            this.Close();
        }

    }
}
