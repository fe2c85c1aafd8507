/*
 * Holds one process-wide lock timeout in milliseconds, 60000 by default, guarded by a single
 * static lock. Reader and writer lock wrappers elsewhere read it through LockTimeout, and
 * ChangeTimeout and ResetTimeout change it. Setting creates a shared instance the first time it is
 * read.
 */
namespace MelviRix.Server.Base
{
    public class GlobalSetting
    {
        const int defaultLockTimeout = 60000; // 1 minute
        static object lockObj = new object();
        static int lockTimeout = defaultLockTimeout;

        public static GlobalSetting Setting
        {
            get
            {
                if(setting == null)
                {
                    setting = new GlobalSetting();
                }

                return setting;
            }
        }

        public static int LockTimeout
        {
            get
            {
                int result = 0;
                lock (lockObj)
                {
                    result = lockTimeout;
                }
                
                return result;
            }
        }

        /// <summary>
        /// No range check is made: any int, including zero or a negative value, is stored as given
        /// and used by the next lock acquisition.
        /// </summary>
        public static void ChangeTimeout(int milliSec)
        {
            lock (lockObj)
            {
                lockTimeout = milliSec;
            }
        }

        public static void ResetTimeout()
        {
            lock (lockObj)
            {
                lockTimeout = defaultLockTimeout;
            }
        }

        static GlobalSetting setting = null;

        public GlobalSetting()
        { }
    }
}
