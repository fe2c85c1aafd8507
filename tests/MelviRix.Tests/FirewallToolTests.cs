/*
 * Runs FirewallTool.exe under mono with a stub netsh placed first on PATH, and reads back the
 * command lines the stub writes to the file named by NETSH_LOG. The test installs rules for the
 * programs present in a folder and then uninstalls with /u.
 */
using System;
using System.IO;
using System.Linq;
using Xunit;

namespace MelviRix.Tests
{
    public class FirewallToolTests
    {
        private static string[] Run(string folder, string args, string netshLog, int expectedLines)
        {
            // The stub folder goes first on PATH (':'-separated, as on Unix), so the tool runs it
            // in place of a real netsh.
            string stubDir = Path.Combine(TestHelper.RepoDir, "stubs", "netsh");
            TestHelper.RunMono(Path.Combine(folder, "FirewallTool.exe"), args, info =>
            {
                info.EnvironmentVariables["PATH"] = stubDir + ":" + Environment.GetEnvironmentVariable("PATH");
                info.EnvironmentVariables["NETSH_LOG"] = netshLog;
            });
            // The tool does not wait for netsh.
            TestHelper.WaitFor(() => File.Exists(netshLog) && File.ReadAllLines(netshLog).Length >= expectedLines);
            // After the expected lines arrive, a short pause lets any extra lines land, so the
            // exact-count checks can see them.
            System.Threading.Thread.Sleep(300);
            string[] lines = File.Exists(netshLog) ? File.ReadAllLines(netshLog) : new string[0];
            // Deleted so the next Run starts from an empty log.
            File.Delete(netshLog);
            return lines;
        }

        [Fact]
        public void AddsOneRuleForEachProgramPresentAndDeletesAllFourByName()
        {
            string folder = TestHelper.NewTempDir();
            File.Copy(Path.Combine(TestHelper.BinDir, "FirewallTool.exe"), Path.Combine(folder, "FirewallTool.exe"));
            // Empty files stand in for two of the programs: only their existence matters.
            File.WriteAllText(Path.Combine(folder, "DAQTestServer.exe"), "");
            Directory.CreateDirectory(Path.Combine(folder, "Drivers", "Proxy"));
            File.WriteAllText(Path.Combine(folder, "Drivers", "Proxy", "ProxyProcess.exe"), "");
            string netshLog = Path.Combine(folder, "netsh.log");

            string[] added = Run(folder, "", netshLog, 2);
            // Only the two programs present get an add rule.
            Assert.Equal(2, added.Length);
            Assert.Contains(added, l => l == string.Format("advfirewall firewall add rule name=DAQTest Server dir=in action=allow program={0}", Path.Combine(folder, "DAQTestServer.exe")));
            Assert.Contains(added, l => l.StartsWith("advfirewall firewall add rule name=DAQTest Proxy ") && l.EndsWith(Path.Combine(folder, "Drivers", "Proxy", "ProxyProcess.exe")));

            // Uninstall deletes all four rules by name, whether or not their programs are present.
            // The names are compared in sorted order.
            string[] removed = Run(folder, "/u", netshLog, 4);
            Assert.Equal(new[] { "DAQTest File Server", "DAQTest Proxy", "DAQTest Server", "DAQTest Web Server" },
                removed.Select(l => l.Replace("advfirewall firewall delete rule name=", "")).OrderBy(n => n).ToArray());
        }
    }
}
