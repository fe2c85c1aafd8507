using System.IO;
using System.Windows;
using MelviRix.iSMARTDAC;
using MelviRix.Log;

namespace DataFileUtility
{
    /// <summary>
    /// The data-file tool; its main window is MainWindow. The log goes to log/Log.txt in the
    /// tool's settings folder.
    /// </summary>
    public partial class App : Application
    {
        protected override void OnStartup(StartupEventArgs e)
        {
            LogWriter.SetSoftwareName("DataFileUtility");
            LogWriter.SetPath(Path.Combine(AppHelper.GetAppDataFolder(), "log"), "Log.txt");
            base.OnStartup(e);
        }
    }
}
