/*
 * Starts the test server: logs into a log folder beside the executable, reads host, port and data
 * folder from the app settings with defaults, recovers stored tests and opens the service. It then
 * blocks until Enter or SIGTERM, closes the service and finalizes the log.
 */
using System;
using System.Configuration;
using System.IO;
using System.Reflection;
using MelviRix.Log;
using Mono.Unix;
using Mono.Unix.Native;

namespace DAQTestServer
{
    class Program
    {
        /// <summary>
        /// Starts the test server from its .config and runs it until Enter, or, with no console
        /// input, until the process is stopped (SIGTERM).
        /// </summary>
        static void Main(string[] args)
        {
            string exeFolder = Path.GetDirectoryName(Assembly.GetEntryAssembly().Location);
            LogWriter.SetSoftwareName("DAQTestServer");
            LogWriter.SetPath(Path.Combine(exeFolder, "log"), "Log.txt");

            string hostName = ConfigurationManager.AppSettings["ServiceHost"];
            if (String.IsNullOrEmpty(hostName))
            {
                hostName = "localhost";
            }
            int port;
            // A missing or unparsable ServicePort falls back to 8524.
            if (!Int32.TryParse(ConfigurationManager.AppSettings["ServicePort"], out port))
            {
                port = 8524;
            }
            // A relative DataFolder lies under the executable's folder; Path.Combine returns an
            // absolute one unchanged.
            string dataFolder = Path.Combine(exeFolder, ConfigurationManager.AppSettings["DataFolder"] ?? "data");

            TestService service = new TestService(dataFolder);
            // Recovery runs before Open, so no client call arrives while stored tests are still
            // being recovered.
            service.RecoverTests();
            service.Open(hostName, port);
            LogWriter.Instance.WriteToLog(EventLogEntryType.Information, String.Format("Start DAQTestServer on net.tcp://{0}:{1}/TestService, data in {2}", hostName, port, dataFolder));
            Console.WriteLine("DAQTestServer listens on net.tcp://{0}:{1}/TestService. Press Enter to stop.", hostName, port);

            // ReadLine returns null when input has ended, as when run without a console, so the
            // wait falls to SIGTERM.
            if (Console.ReadLine() == null)
            {
                new UnixSignal(Signum.SIGTERM).WaitOne();
            }

            service.Close();
            LogWriter.Instance.WriteToLog(EventLogEntryType.Information, "Stop DAQTestServer");
            LogWriter.Instance.FinalizeLog();
        }
    }
}
