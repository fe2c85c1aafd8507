using System.Collections.Generic;

namespace MelviRix.TestServer
{
    /// <summary>
    /// Server-side plugin for opening a host and moving projects in and out of DB2 files.
    /// SetCurrentUser records the acting user for later operations.
    /// </summary>
    public interface ITestServicePlugin
    {
        bool Open(string hostName);
        void Close();

        /// <summary>
        /// Call before Export or Import so that work is attributed to this user.
        /// </summary>
        void SetCurrentUser(long id, string name);

        // 取出時, 於 DB2 建立 Project 檔, 完成後須 dispose 釋放檔案
        bool ExportProjects(List<long> projectIds, string dbFilePathInServer);

        // 灌入時, 將 DB2 檔案中的 Project 資料加入, 完成後 dispose 釋放檔案
        bool ImportProjects(string dbFilePathInServer, long parentID, List<long> projectIds, bool overwrite);
    }
}
