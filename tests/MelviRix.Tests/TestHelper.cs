using System;
using System.Diagnostics;
using System.IO;
using System.Net.Sockets;
using System.Threading;

namespace MelviRix.Tests
{
    /// <summary>
    /// Folders and processes the tests share.
    /// </summary>
    public static class TestHelper
    {
        /// <summary>The shared output folder, bin/ at the repository root.</summary>
        public static string BinDir
        {
            get { return Path.GetDirectoryName(typeof(TestHelper).Assembly.Location); }
        }

        public static string RepoDir
        {
            get { return Path.GetFullPath(Path.Combine(BinDir, "..")); }
        }

        public static string NewTempDir()
        {
            string dir = Path.Combine(Path.GetTempPath(), "melvirix-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(dir);
            return dir;
        }

        /// <summary>Runs a program of bin/ (or any exe) under mono and returns its standard output.</summary>
        public static string RunMono(string exe, string args, Action<ProcessStartInfo> setup = null, int timeoutMs = 60000)
        {
            var info = new ProcessStartInfo("mono", "\"" + exe + "\" " + args) { UseShellExecute = false, RedirectStandardOutput = true };
            setup?.Invoke(info);
            using (var p = Process.Start(info))
            {
                string output = p.StandardOutput.ReadToEnd();
                if (!p.WaitForExit(timeoutMs))
                {
                    p.Kill();
                    throw new TimeoutException(exe);
                }
                return output;
            }
        }

        /// <summary>Polls until the condition holds or the time is over.</summary>
        public static bool WaitFor(Func<bool> condition, int timeoutMs = 10000)
        {
            var end = DateTime.Now.AddMilliseconds(timeoutMs);
            while (!condition())
            {
                if (DateTime.Now > end)
                {
                    return false;
                }
                Thread.Sleep(50);
            }
            return true;
        }

        /// <summary>Waits until a server on 127.0.0.1 accepts connections on the port.</summary>
        public static bool WaitForListener(int port)
        {
            return WaitFor(() =>
            {
                try
                {
                    new TcpClient("127.0.0.1", port).Close();
                    return true;
                }
                catch (SocketException)
                {
                    return false;
                }
            });
        }
    }
}
