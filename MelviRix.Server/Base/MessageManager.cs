/*
 * Keeps an in-memory log of instant messages that holds only the newest 2000. Producers append to
 * it under a writer lock, and readers query it by message number range or by time under a reader
 * lock. When OnExecute is called with a count divisible by 600, the messages not yet written are
 * appended to monthly text files. lastWriteMessageNo records how far that writing has got. Manager
 * hands out one shared instance, created under creationLock.
 */
using System.Collections.Generic;
using MelviRix.Message;
using System.Threading;
using MelviRix.Data.Engine;
using System.Linq;
using MelviRix.Test.Base;
using System;
using System.IO;

namespace MelviRix.Server.Base
{
    public class MessageManager : IExecutable
    {
        static MessageManager messageManager;
        static readonly object creationLock = new object();
        public static MessageManager Manager
        {
            get
            {
                lock (creationLock)
                {
                    if (messageManager == null)
                    {
                        messageManager = new MessageManager();
                    }
                }

                return messageManager;
            }
        }

        /// <summary>
        /// Upper bound on kept messages; each append past it drops the oldest one, so the list
        /// never holds more than 2000 after an append returns.
        /// </summary>
        int maxMessageNum = 2000;
        List<InstantMessage> messages = new List<InstantMessage>();
        ReaderWriterLock rwLock = new ReaderWriterLock();

        /// <summary>
        /// Number of the last message written to the log file; -1 means nothing has been written
        /// yet, so the first flush asks from number 0, which is raised to the oldest kept number.
        /// </summary>
        long lastWriteMessageNo = -1;

        public MessageManager()
        { }

        public void AppendMessage(InstantMessageCode code, params object[] args)
        {
            using (new WriterLockWrapper(rwLock, GlobalSetting.LockTimeout))
            {
                messages.Add(InstantMessage.Alloc(code, args));
                if (messages.Count > maxMessageNum)
                {
                    messages.RemoveAt(0);
                }
            }
        }

        public void AppendMessage(long objectID, InstantMessageCode code, params object[] args)
        {
            using (new WriterLockWrapper(rwLock, GlobalSetting.LockTimeout))
            {
                messages.Add(InstantMessage.Alloc(objectID, code, args));
                if (messages.Count > maxMessageNum)
                {
                    messages.RemoveAt(0);
                }
            }
        }

        /// <summary>
        /// Negative start means the newest message only, and negative end means up to the newest.
        /// Values below the oldest kept number are raised to it, and an end past the newest is
        /// lowered to it.
        /// </summary>
        public void GetMessage(long start, long end, out List<InstantMessage> messageList)
        {
            int startIndex = 0;
            int endIndex = 0;
            using (new ReaderLockWrapper(rwLock, GlobalSetting.LockTimeout))
            {
                messageList = new List<InstantMessage>();
                if (messages.Count > 0)
                {
                    long startNo = messages[0].MessageNo;
                    long endNo = messages[messages.Count - 1].MessageNo;

                    if (start < 0)
                    {
                        start = endNo;
                    }
                    else if (start < startNo)
                    {
                        start = startNo;
                    }

                    if (end < 0)
                    {
                        end = endNo;
                    }
                    else if (end < startNo)
                    {
                        end = startNo;
                    }
                    else if (end > endNo)
                    {
                        end = endNo;
                    }

                    // The index arithmetic assumes kept messages carry consecutive numbers.
                    // Example: kept numbers 100..199 with start 150 and end 300 give end 199,
                    // startIndex 50 and endIndex 99, returning messages 150..199.
                    startIndex = (int)(start-startNo);
                    endIndex = startIndex + (int)(end-start);
                    for (int i = startIndex; i <= endIndex; i++)
                    {
                        messageList.Add(messages[i]);
                    }
                }
            }
        }

        public void GetMessage(DateTime startTime, out List<InstantMessage> messageList)
        {
            using (new ReaderLockWrapper(rwLock, GlobalSetting.LockTimeout))
            {
                // A linear scan that keeps list order and returns a new list, so the caller can
                // use it after the lock is released.
                messageList = messages.Where(m => m.Time >= startTime).ToList();
            }
        }

        public void WriteMessageToLogFile()
        {
            using (new ReaderLockWrapper(rwLock, GlobalSetting.LockTimeout))
            {
                List<InstantMessage> newMessages;
                // Asks for everything after the last written number up to the newest, with the
                // same clamping as the range query.
                this.GetMessage(lastWriteMessageNo + 1, -1, out newMessages);

                if (newMessages.Count > 0)
                {
                    WriteMessageToLogFile(newMessages);

                    // Recorded only when something was written, so the next flush continues after
                    // this batch.
                    lastWriteMessageNo = newMessages[newMessages.Count - 1].MessageNo;
                }
            }
            
        }

        void WriteMessageToLogFile(List<InstantMessage> msgs)
        {
            try
            {
                // Log files sit in a log folder beside the entry assembly; the folder is not
                // created here.
                string path = Path.GetDirectoryName(System.Reflection.Assembly.GetEntryAssembly().Location) + "/log/";

                foreach (InstantMessage msg in msgs)
                {

                    // One file per month of the message time, opened in append mode and closed
                    // again for every message.
                    using (FileStream fs = System.IO.File.Open(path + "DAQTestServer_" + msg.Time.ToString("yyyy-MM") + "_Message.txt", FileMode.Append, FileAccess.Write))
                    {
                        using (StreamWriter sw = new StreamWriter(fs))
                        {
                            sw.WriteLine(MakeLogMessageString(msg));
                        }
                    }
                }
            }
            catch (Exception e)
            {
                // Any exception ends the loop for this batch and is only printed to the console.
                Console.WriteLine(e.Message);
            }
        }

        string MakeLogMessageString(InstantMessage msg)
        {
            // Time as month/day and clock time, then type and text separated by tabs, then the
            // numeric code padded to three digits such as (007).
            return msg.Time.ToString("MM/dd HH:mm:ss") + "\t" + msg.Type.ToString() + "\t" + msg.Message + string.Format("({0:000})", (int)msg.Code);
        }

        public void OnExecute(long count)
        {
            if (count % 600 == 0)
            {
                WriteMessageToLogFile();
            }
        }
    }
}
