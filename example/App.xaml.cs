/*
 * The example's start: settings are saved on exit, and an unhandled exception is logged and shown
 * in the library's crash report before the program closes.
 */
using System.Windows;
using System.Windows.Threading;
using ImmerseLib;
using ImmerseLib.Util;
using ImmerseLib.View;

namespace ImmersEdExample
{
    public partial class App : Application
    {
        protected override void OnStartup(StartupEventArgs e)
        {
            base.OnStartup(e);
            AppSettings.instance.SetApp(this);
        }

        private void App_DispatcherUnhandledException(object sender, DispatcherUnhandledExceptionEventArgs e)
        {
            Logger.LogException(LogLevel.Fatal, e.Exception);
            new CrashReport().ShowDialog();
            e.Handled = true;
            Shutdown();
        }
    }
}
