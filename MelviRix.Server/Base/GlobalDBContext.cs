/*
 * Holds one process-wide wrapper around an EF ConfigdataEntities context and a ReaderWriterLock
 * that guards it. The authentication, device-list and test-item lookups each take the writer lock
 * through WriterLockWrapper with GlobalSetting.LockTimeout, so they run one at a time with each
 * other. They also run one at a time with outside code that brackets direct DBContext use with
 * AcquireLock and ReleaseLock. SetTBTestModified forwards a test ID to any TBTestChanged
 * subscriber.
 */
using MelviRix.Test.DBAccess;
using System.Threading;
using System.Linq;
using MelviRix.Test.Base;
using System.Collections.Generic;
namespace MelviRix.Server.Base
{
    /// <summary>
    /// Single shared EF context; callers must hold AcquireLock around direct DBContext use, since
    /// the context itself is not locked.
    /// </summary>
    public class GlobalDBContext
    {
        /// <summary>
        /// Only the writer side of this lock is ever taken, so even read-only lookups here are
        /// serialized.
        /// </summary>
        private ReaderWriterLock rwLock;
        private ConfigdataEntities context;

        private static GlobalDBContext globalDBContext;
        private static readonly object creationLock = new object();
        
        public static GlobalDBContext Context
        {
            get
            {
                // Created under a lock, so two first callers share one instance.
                lock (creationLock)
                {
                    if (globalDBContext == null)
                    {
                        globalDBContext = new GlobalDBContext();
                    }
                }

                return globalDBContext;
            }
        }
        public ConfigdataEntities DBContext
        {
            get
            {
                return context;
            }
        }

        /// <summary>
        /// Public delegate field; it stays null until a handler is attached, which is why
        /// SetTBTestModified checks it first.
        /// </summary>
        public NotifyTBTestChangedHandler TBTestChanged;

        

        public GlobalDBContext()
        {
            rwLock = new ReaderWriterLock();
            context = new ConfigdataEntities();
        }

        public void AcquireLock()
        {
            // Throws ApplicationException if the lock is not granted within LockTimeout.
            rwLock.AcquireWriterLock(GlobalSetting.LockTimeout);
        }

        public void ReleaseLock()
        {
            // ReaderWriterLock throws if the calling thread does not hold the writer lock, so
            // every call must follow its own AcquireLock on the same thread.
            rwLock.ReleaseWriterLock();
        }

        public void SetTBTestModified(long testID)
        {
            if (TBTestChanged != null)
            {
                // The Guid argument is always Guid.Empty from this path.
                TBTestChanged(this, System.Guid.Empty, testID);
            }
        }

        public bool AuthenticateUser(string userName, byte[] password, out User user)
        {
            bool result = false;
            using (new WriterLockWrapper(rwLock, GlobalSetting.LockTimeout))
            {
                // Store values win so credential changes made outside this context are seen.
                context.Refresh(System.Data.Objects.RefreshMode.StoreWins, context.TBUser);
                user = null;
                // The ref argument was set to null just above, so user stays null unless
                // Authenticate assigns it.
                result = PermissionManager.Authenticate(this.context, userName, password, ref user);
            }
            return result;
        }

        public bool GetDBDeviceList(out List<DeviceSetting> deviceList)
        {
            System.Collections.ObjectModel.ObservableCollection<DeviceSetting> deviceSettingList = null;
            using (new WriterLockWrapper(rwLock, GlobalSetting.LockTimeout))
            {
                DBDevice.GetItems(this.context, ref deviceSettingList);
            }
            bool result = false;
            // A null list from DBDevice.GetItems gives false and a null deviceList; the copy to
            // List runs outside the lock.
            if (deviceSettingList != null)
            {
                deviceList = deviceSettingList.ToList();
                result = true;
            }
            else
            {
                deviceList = null;
            }
            return result;
        }

        public bool GetTestItem(long id, out TestNode node)
        {
            bool result = false;
            using (new WriterLockWrapper(rwLock, GlobalSetting.LockTimeout))
            {
                result = DBTest.GetItem(this.context, id, out node);
            }

            return result;
        }
    }
}
