// Stand-in for the client's UI automation of VZConfig, the VZ20X maker's Windows set-up tool,
// which is not here: it drives no window and only writes to the log that it did nothing.
using MelviRix.Log;

namespace MelviRix.Test.Panel.Common
{
    public static class UIAutomationVZ20X
    {
        /// <summary>
        /// Would connect the running VZConfig to the VZ20X at host with this login.
        /// </summary>
        public static void VZConfigAutoConnect(string host, string userName, string password)
        {
            LogWriter.Instance.WriteToLog(EventLogEntryType.Information,
                string.Format("VZConfig is not here: no automatic connect to {0}.", host));
        }
    }
}
