/*
 * Checks the log writer and the message helpers through their static entry points. LogWriterTests
 * sets the software name and the log path, writes one entry and one null entry, and reads the file
 * after FinalizeLog. ResourceHelperTests checks that each code maps to its resource text. It also
 * checks that messages appended through MessageManager get their text, type and object ID from the
 * code.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using MelviRix.Log;
using MelviRix.Message;
using MelviRix.Server.Base;
using Xunit;

namespace MelviRix.Tests
{
    [Collection("LogWriter")]
    public class LogWriterTests
    {
        [Fact]
        public void WritesLinesToTheFileSetPathNames()
        {
            string folder = Path.Combine(TestHelper.NewTempDir(), "log");
            // These are process-wide settings, and the LogWriter collection keeps other tests in
            // that collection from running at the same time.
            LogWriter.SetSoftwareName("LogTest");
            LogWriter.SetPath(folder, "Log.txt");
            Log.Log appended = null;
            LogAppendedHandler handler = (Log.Log log) => appended = log;
            // The event is static, so the handler is removed in finally whatever happens.
            LogWriter.LogAppendedEvent += handler;
            try
            {
                LogWriter.Instance.WriteToLog(EventLogEntryType.Information, "hello log");
                // A null entry does not throw: it becomes an [Error] line that reads null
                // exception.
                LogWriter.Instance.WriteToLog(null);
                // Flushes the log before the file is read.
                LogWriter.Instance.FinalizeLog();
            }
            finally
            {
                LogWriter.LogAppendedEvent -= handler;
            }

            string[] lines = File.ReadAllLines(Path.Combine(folder, "Log.txt"));
            Assert.Contains(lines, l => l.Contains("hello log") && l.Contains("LogTest") && l.Contains("Information"));
            Assert.Contains(lines, l => l.Contains("[Error]") && l.Contains("null exception"));
            // The handler holds the last entry raised, the null one, which was raised as Error.
            Assert.Equal(EventLogEntryType.Error, appended.Type);
        }
    }

    /// <summary>
    /// InstantMessage.Alloc takes a number of the process-wide count, which the servers' message
    /// lists run on without a gap: so these run in turn with the server tests.
    /// </summary>
    [Collection("ConfigData")]
    public class ResourceHelperTests
    {
        [Fact]
        public void GivesTheTextOfEachCodeAndNullForAnUnknownOne()
        {
            Assert.Equal("IDS_DatabaseError", ResourceHelper.Helper.GetString(ErrorCode.DatabaseError));
            Assert.Equal("IDS_Exit", ResourceHelper.Helper.GetString(MessageCode.Exit));
            Assert.Equal("IDS_DeleteDevice", ResourceHelper.Helper.GetString(WarningCode.DeleteDevice));
            Assert.Equal("IDS_Ethernet", ResourceHelper.Helper.GetString("IDS_Ethernet"));
            // ErrorCode 1 has no text here, and the lookup gives null.
            Assert.Null(ResourceHelper.Helper.GetString((ErrorCode)1));
            // Every ErrorCode except None has text.
            foreach (ErrorCode code in Enum.GetValues(typeof(ErrorCode)).Cast<ErrorCode>().Where(c => c != ErrorCode.None))
            {
                Assert.NotNull(ResourceHelper.Helper.GetString(code));
            }
            foreach (InstantMessageCode code in Enum.GetValues(typeof(InstantMessageCode)))
            {
                Assert.NotNull(ResourceHelper.Helper.GetString(code));
            }
        }

        [Fact]
        public void InstantMessageTakesItsTextAndTypeFromTheCode()
        {
            // Through the server's message store, the caller of Alloc: its numbers must stay
            // contiguous for the server tests that read it in the same process.
            DateTime start = DateTime.Now;
            // Without an object, ObjectID is -1.
            MessageManager.Manager.AppendMessage(InstantMessageCode.IMLogin, "admin");
            MessageManager.Manager.AppendMessage(7, InstantMessageCode.IMStopTest);
            List<InstantMessage> messages;
            // Fetches the messages from start on; Single picks these two out by code and object.
            MessageManager.Manager.GetMessage(start, out messages);
            InstantMessage first = messages.Single(m => m.Code == InstantMessageCode.IMLogin && m.ObjectID == -1);
            InstantMessage second = messages.Single(m => m.Code == InstantMessageCode.IMStopTest && m.ObjectID == 7);

            Assert.Equal("IDS_IMLogin", first.Message);
            Assert.Equal(InstantMessageType.System, first.Type);
            Assert.Equal(-1, first.ObjectID);
            Assert.Equal(InstantMessageType.Test, second.Type);
            Assert.Equal(7, second.ObjectID);
            // Numbers rise in the order the messages were appended.
            Assert.True(second.MessageNo > first.MessageNo);
        }
    }
}
