/*
 * Holds the applet version bytes in mutable static fields, and on startup creates and shows the
 * main window.
 */
using System.Windows;

namespace Mivivel.Windows.Client
{
    public static class AppConfig
    {
        public static byte AppletVersionMajor = 9;
        public static byte AppletVersionMinor = 1;
    }

    public partial class App : Application
    {
        protected override void OnStartup(StartupEventArgs e)
        {
            base.OnStartup(e);
            new MainWindow().Show();
        }
    }
}
