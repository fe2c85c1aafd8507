using System;
using System.Threading;

namespace MelviRix.Data.Core
{
    public static class FileMutexExecutor
    {
        /// <summary>
        /// Runs the action while holding the system-wide mutex of that name (a data file's name),
        /// so the recorder and the readers of one file never touch it at once.
        /// </summary>
        public static void MutexExec(string name, Action action)
        {
            using (Mutex mutex = new Mutex(false, name))
            {
                try
                {
                    mutex.WaitOne();
                }
                catch (AbandonedMutexException)
                {
                    // the owner died; the mutex is ours now
                }
                try
                {
                    action();
                }
                finally
                {
                    mutex.ReleaseMutex();
                }
            }
        }
    }
}
