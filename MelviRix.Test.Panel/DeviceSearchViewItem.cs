/*
 * Holds one found device's fields for the search result grid; every value is set once in the
 * constructor and is read-only afterwards, since all setters are private.
 */
namespace MelviRix.Test.Panel
{
    /// <summary>
    /// One device a search found, as the result list shows it.
    /// </summary>
    public class DeviceSearchViewItem
    {
        public string DevType { get; private set; }
        public string HostName { get; private set; }
        public int PortNo { get; private set; }
        public string UserName { get; private set; }
        public string UserID { get; private set; }
        public string Password { get; private set; }
        public string ExtraInfo { get; private set; }

        /// <summary>
        /// Takes the fields in the order the properties are declared; none is checked, so null
        /// strings are stored as given.
        /// </summary>
        public DeviceSearchViewItem(string devType, string hostName, int portNo, string userName, string userID, string password, string extraInfo)
        {
            this.DevType = devType;
            this.HostName = hostName;
            this.PortNo = portNo;
            this.UserName = userName;
            this.UserID = userID;
            this.Password = password;
            this.ExtraInfo = extraInfo;
        }
    }
}
