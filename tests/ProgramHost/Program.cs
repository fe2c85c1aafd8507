// Test helper: runs one public static method (string[] args) of the test assembly in a program of
// its own, for jobs that need what a program has: an entry assembly with Drivers/ beside it, or a
// network namespace (ip netns exec). It prints the log lines; it exits with 0 when the method
// returns and with 1, the exception printed, when it throws.
//   mono bin/ProgramHost.exe <type> <method> [args...]
using System;
using System.IO;
using System.Linq;
using System.Reflection;
using MelviRix.Log;

namespace MelviRix.Tests
{
    class Program
    {
        static int Main(string[] args)
        {
            LogWriter.LogAppendedEvent += log => Console.WriteLine("{0}: {1}", log.Type, log.Message);
            string dir = Path.GetDirectoryName(Assembly.GetEntryAssembly().Location);
            try
            {
                Type type = Assembly.LoadFrom(Path.Combine(dir, "MelviRix.Tests.dll")).GetType(args[0], true);
                type.GetMethod(args[1]).Invoke(null, new object[] { args.Skip(2).ToArray() });
                return 0;
            }
            catch (TargetInvocationException ex)
            {
                Console.WriteLine(ex.InnerException);
                return 1;
            }
        }
    }
}
