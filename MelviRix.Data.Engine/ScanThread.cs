using System;
using System.Threading;
using MelviRix.Log;

namespace MelviRix.Data.Engine
{
    /// <summary>
    /// A background thread calling OnScan every Interval until stopped; it can be started again
    /// after Stop.
    /// </summary>
    public class ScanThread
    {
        private readonly object sync = new object();
        private Thread thread;
        private ManualResetEvent stopEvent;

        public ScanThread()
        {
            Interval = new TimeSpan(0, 0, 0, 0, 100);
        }

        public TimeSpan Interval { get; set; }

        /// <summary>
        /// Called with the time of the scan and whether scans were skipped before it (the last
        /// one overran its interval).
        /// </summary>
        public Action<DateTime, bool> OnScan { get; set; }

        public void Start()
        {
            lock (sync)
            {
                if (thread == null)
                {
                    // each run has its own stop event, so a run still ending is not restarted
                    ManualResetEvent stop = new ManualResetEvent(false);
                    stopEvent = stop;
                    thread = new Thread(() => Run(stop)) { IsBackground = true, Name = "ScanThread" };
                    thread.Start();
                }
            }
        }

        /// <param name="wait">true: returns when the thread has ended; OnScan itself passes false, as a thread cannot wait for itself.</param>
        public void Stop(bool wait)
        {
            Thread running;
            lock (sync)
            {
                running = thread;
                if (running == null)
                {
                    return;
                }
                stopEvent.Set();
                thread = null;
            }
            if (wait && running != Thread.CurrentThread)
            {
                running.Join();
            }
        }

        private void Run(ManualResetEvent stop)
        {
            DateTime next = DateTime.Now;
            while (!stop.WaitOne(System.Math.Max(0, (int)(next - DateTime.Now).TotalMilliseconds)))
            {
                DateTime now = DateTime.Now;
                bool skip = now >= next + Interval;
                next = skip ? now + Interval : next + Interval;
                try
                {
                    Action<DateTime, bool> onScan = OnScan;
                    if (onScan != null)
                    {
                        onScan(now, skip);
                    }
                }
                catch (Exception e)
                {
                    LogWriter.Instance.WriteToLog(e);
                }
            }
        }
    }
}
