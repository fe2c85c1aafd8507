/*
 * Adds or removes inbound Windows Firewall allow rules for the DAQTest executables beside this
 * tool by starting netsh once per program. Add and remove use the same rule names, so removal
 * matches the rules that install created. Each netsh process is started without waiting, and
 * failures are swallowed.
 */
using System;
using System.IO;
using System.Reflection;
using System.Diagnostics;

namespace FirewallTool
{
    class Program
    {
        static void Main(string[] args)
        {
            // Paths come from the tool's own folder, so the result does not depend on the current
            // working directory.
            string codeBase = Path.GetDirectoryName(Assembly.GetEntryAssembly().Location);
            string serverPath = Path.Combine(codeBase, "DAQTestServer.exe");
            string fileServerPath = Path.Combine(codeBase, "DAQTestFileServer.exe");
            string webServerPath = Path.Combine(codeBase, "DAQTestWebServer.exe");
            string proxyPath = Path.Combine(codeBase, "Drivers", "Proxy", "ProxyProcess.exe");

            // Only a single "/u" argument uninstalls; no arguments, or anything else, installs.
            if (args.Length == 1 && args[0] == "/u")
            {
                RemoveFirewallException("DAQTest Server");
                RemoveFirewallException("DAQTest File Server");
                RemoveFirewallException("DAQTest Web Server");
                RemoveFirewallException("DAQTest Proxy");
            }
            else
            {
                AddFirewallException("DAQTest Server", serverPath);
                AddFirewallException("DAQTest File Server", fileServerPath);
                AddFirewallException("DAQTest Web Server", webServerPath);
                AddFirewallException("DAQTest Proxy", proxyPath);
            }
        }

        private static void AddFirewallException(string exceptionName, string path)
        {
            try
            {
                // A missing executable is skipped, so no rule is added for it.
                if (File.Exists(path))
                {
                    // The quotes keep names and paths that contain spaces as single netsh values.
                    string arguments = string.Format("advfirewall firewall add rule name=\"{0}\" dir=in action=allow program=\"{1}\"", exceptionName, path);
                    Process.Start(new ProcessStartInfo("netsh.exe", arguments) { CreateNoWindow = true, UseShellExecute = false, Verb = "runas" });
                }
            }
            catch (Exception)
            {
            }
        }

        private static void RemoveFirewallException(string exceptionName)
        {
            try
            {
                // Rules are matched by name alone, so no path is needed here.
                string arguments = string.Format("advfirewall firewall delete rule name=\"{0}\"", exceptionName);
                Process.Start(new ProcessStartInfo("netsh.exe", arguments) { CreateNoWindow = true, UseShellExecute = false, Verb = "runas" });
            }
            catch (Exception)
            {
            }
        }
    }
}
