using System;
using System.Threading;

namespace MelviRix.Test.Base
{
    /// <summary>
    /// Holds the writer lock of a ReaderWriterLock from construction until Dispose; throws as
    /// ReaderWriterLock does when the lock is not had within timeout milliseconds.
    /// </summary>
    public class WriterLockWrapper : IDisposable
    {
        private ReaderWriterLock rwLock;

        public WriterLockWrapper(ReaderWriterLock rwLock, int timeout)
        {
            rwLock.AcquireWriterLock(timeout);
            this.rwLock = rwLock;
        }

        public void Dispose()
        {
            if (rwLock != null)
            {
                rwLock.ReleaseWriterLock();
                rwLock = null;
            }
        }
    }

    /// <summary>
    /// Holds a reader lock of a ReaderWriterLock from construction until Dispose.
    /// </summary>
    public class ReaderLockWrapper : IDisposable
    {
        private ReaderWriterLock rwLock;

        public ReaderLockWrapper(ReaderWriterLock rwLock, int timeout)
        {
            rwLock.AcquireReaderLock(timeout);
            this.rwLock = rwLock;
        }

        public void Dispose()
        {
            if (rwLock != null)
            {
                rwLock.ReleaseReaderLock();
                rwLock = null;
            }
        }
    }
}
