using System;
using System.Configuration;

using MelviRix.Test.DBAccess;
namespace MelviRix.Server.Base
{
    /// <summary>
    /// Client Session, 
    /// </summary>
    public class Session
    {
        /// <summary>
        /// Set at construction and by Activate; CheckTimeout measures elapsed time from this
        /// moment.
        /// </summary>
        private DateTime activeTime;
        /// <summary>
        /// Fixed for the session's lifetime, because the SessionTimeout setting is read only in the
        /// constructor.
        /// </summary>
        private TimeSpan timeout;

        /// <summary>
        /// Session ID
        /// </summary>
        public Guid ID { get; private set; }

        /// <summary>
        /// User class
        /// </summary>
        public MelviRix.Test.Base.User User { get; set; }

        /// <summary>
        /// DataBase Context
        /// </summary>
        public ConfigdataEntities DBContext { get; private set; }

        /// <summary>
        /// Device test ID, default -1
        /// </summary>
        public long DeviceTestID { get; set; }

        /// <summary>
        /// client address
        /// </summary>
        public string ClientAddress { get; private set; }

        /// <summary>
        /// description
        /// </summary>
        public string SessionInfo
        {
            // User must be non-null here, because User.Name is read without a check. The IDs are
            // left-aligned and padded to the widths shown, which keeps log lines in columns.
            get { return String.Format("ID:{0,-20} UserName:{1,-10} IPAddress:{2,-16} ActiveTime:{3}", ID, User.Name, ClientAddress, activeTime); }
        }

        /// <summary>
        /// client version
        /// </summary>
        public Version ClientVersion { get; private set; }

        /// <summary>
        /// initilize function
        /// </summary>
        /// <param name="user"></param>
        /// <param name="clientAddress"></param>
        /// <param name="clientVersion"></param>
        public Session(MelviRix.Test.Base.User user, string clientAddress, Version clientVersion)
        {
            // create session id
            ID = Guid.NewGuid();
            User = user;
            activeTime = DateTime.Now;
            // SessionTimeout is read in seconds. For example, "90" gives 1 minute 30 seconds.
            string s = ConfigurationManager.AppSettings["SessionTimeout"];
            int value = 60;
            // A missing or non-integer setting falls back to 1 minute. Zero and negative values
            // parse successfully and are used as given. With zero, the session expires once any
            // time has passed. With a negative value, it always reports expired.
            if (!String.IsNullOrEmpty(s) && Int32.TryParse(s, out value))
                timeout = new TimeSpan(0, 0, value);
            else
                timeout = new TimeSpan(0, 1, 0); //default 1 min
            // Each session creates its own context, so tracked entities are not shared between
            // sessions.
            DBContext = new ConfigdataEntities();
            // -1 marks that no device test is associated with the session yet.
            DeviceTestID = -1;
            ClientAddress = clientAddress;
            ClientVersion = clientVersion;
        }

        /// <summary>
        /// update active time
        /// </summary>
        public void Activate()
        {
            // Call this on every client request, or the session expires after the timeout even
            // while in use.
            activeTime = DateTime.Now;
        }

        /// <summary>
        /// check session has been expired
        /// </summary>
        /// <returns></returns>
        public bool CheckTimeout()
        {
            // The comparison is strict, so exactly the timeout elapsed is not yet expired. With 60
            // s and the last activity at 10:00:00, the session expires at 10:01:00 plus any
            // fraction. Because DateTime.Now is local time, a clock change shifts the result.
            return (DateTime.Now - activeTime) > timeout;
        }
    }
}
