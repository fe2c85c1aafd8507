using System;
using MelviRix.Log;
using MelviRix.Test.Base;

namespace MelviRix.Test.DBAccess
{
    public static class DBNode
    {
        /// <summary>
        /// Fills node with the node of the tree with this ID. A node has one name; lcid is taken as
        /// the callers give it.
        /// </summary>
        public static bool GetItem(ConfigdataEntities context, long id, Node node, long lcid)
        {
            try
            {
                return DBTable.SelectInto(context, node, "SELECT * FROM TBNode WHERE ID = @0", id);
            }
            catch (Exception ex)
            {
                LogWriter.Instance.WriteToLog(ex);
                return false;
            }
        }
    }
}
