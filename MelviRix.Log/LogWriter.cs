/*
 * Process-wide log that appends timestamped lines to one file and passes each entry to
 * subscribers. The path, the software name and the lazily created instance are static. All file
 * access happens under one lock object, so SetPath, FinalizeLog and writes from several threads
 * take turns. The file is opened on the first write after a path is set and closed by SetPath or
 * FinalizeLog; a later write reopens it.
 */
using System;
using System.IO;

namespace MelviRix.Log
{
    /// <summary>
    /// Severity of a log line.
    /// </summary>
    public enum EventLogEntryType
    {
        Error = 1,
        Warning = 2,
        Information = 4,
    }

    /// <summary>
    /// One line written to the log.
    /// </summary>
    public class Log
    {
        public DateTime Time { get; set; }
        public EventLogEntryType Type { get; set; }
        public string Message { get; set; }
    }

    public delegate void LogAppendedHandler(Log log);

    /// <summary>
    /// Writes log lines to the file that SetPath names; one writer per process.
    /// </summary>
    public class LogWriter
    {
        #region Private Fields
        private static readonly object lockObj = new object();
        private static string softwareName = "";
        private static string logFilePath;
        private static LogWriter instance;
        private StreamWriter writer;
        #endregion

        #region Public Properties
        public static event LogAppendedHandler LogAppendedEvent;

        public static LogWriter Instance
        {
            get
            {
                lock (lockObj)
                {
                    if (instance == null)
                    {
                        instance = new LogWriter();
                    }
                    return instance;
                }
            }
        }
        #endregion

        #region Public Methods
        public static void SetSoftwareName(string name)
        {
            softwareName = name;
        }

        /// <summary>
        /// The folder is created when missing. Lines written later go to the new file.
        /// </summary>
        public static void SetPath(string folder, string fileName)
        {
            // Created outside the lock; if this throws, the previous path stays in use.
            Directory.CreateDirectory(folder);
            lock (lockObj)
            {
                if (instance != null)
                {
                    // Closing the open writer moves output to the new file, because the next
                    // Append opens logFilePath afresh.
                    instance.Close();
                }
                logFilePath = Path.Combine(folder, fileName);
            }
        }

        public void WriteToLog(EventLogEntryType type, string message)
        {
            Append(new Log() { Time = DateTime.Now, Type = type, Message = message });
        }

        public void WriteToLog(Exception ex)
        {
            WriteToLog(EventLogEntryType.Error, ex == null ? "null exception" : ex.ToString());
        }

        public void WriteDebugLog(EventLogEntryType type, string message)
        {
            WriteToLog(type, "[Debug] " + message);
        }

        public void FinalizeLog()
        {
            lock (lockObj)
            {
                Close();
            }
        }
        #endregion

        #region Private Methods
        private void Append(Log log)
        {
            lock (lockObj)
            {
                // Before SetPath nothing is written, yet the event below still fires.
                if (logFilePath != null)
                {
                    try
                    {
                        if (writer == null)
                        {
                            // Opened in append mode, so earlier lines in the file are kept, and
                            // AutoFlush puts each line on disk at once. Only IOException is
                            // swallowed; other exceptions from opening reach the caller of
                            // WriteToLog.
                            writer = new StreamWriter(logFilePath, true) { AutoFlush = true };
                        }
                        // Line form: the time with milliseconds, the type name in brackets, the
                        // software name, a colon and the message.
                        writer.WriteLine("{0:yyyy-MM-dd HH:mm:ss.fff} [{1}] {2}: {3}", log.Time, log.Type, softwareName, log.Message);
                    }
                    catch (IOException)
                    {
                    }
                }
            }

            // Raised after the lock is released, so subscribers run without holding it and still
            // get the entry when writing hit an IOException.
            LogAppendedEvent?.Invoke(log);
        }

        private void Close()
        {
            if (writer != null)
            {
                writer.Dispose();
                writer = null;
            }
        }
        #endregion
    }
}
