using System;
using System.Collections.Generic;
using Mono.Data.Sqlite;
using MelviRix.Log;
using MelviRix.Test.Base;

namespace MelviRix.Test.DBAccess
{
    /// <summary>
    /// The nodes of the tree (TBNode). A node has its own name and may have one per language
    /// (TBNodeName, e.g. the folders the store starts with); lcid picks it. Errors are logged and
    /// answered with false.
    /// </summary>
    public static class DBNode
    {
        /// <summary>
        /// The columns of TBNode, then Name again in the language @1 where the node has one: the
        /// later column fills the property.
        /// </summary>
        internal const string Columns = "TBNode.*, COALESCE((SELECT Name FROM TBNodeName WHERE TBNodeName.ID = TBNode.ID AND LCID = @1), TBNode.Name) AS Name";

        /// <summary>
        /// The IDs (Sub) of node @0 and of every node under it.
        /// </summary>
        internal const string SubSql = "WITH RECURSIVE Sub(ID) AS (SELECT @0 UNION SELECT TBNode.ID FROM TBNode JOIN Sub ON TBNode.ParentID = Sub.ID) ";

        /// <summary>
        /// Fills node with the node of the tree with this ID, its name in the language lcid.
        /// </summary>
        public static bool GetItem(ConfigdataEntities context, long id, Node node, long lcid)
        {
            try
            {
                return DBTable.SelectInto(context, node, "SELECT " + Columns + " FROM TBNode WHERE ID = @0", id, lcid);
            }
            catch (Exception ex)
            {
                LogWriter.Instance.WriteToLog(ex);
                return false;
            }
        }

        /// <summary>
        /// The nodes whose parent is parentID, each with its own name.
        /// </summary>
        public static bool GetItems(ConfigdataEntities context, long parentID, out List<Node> nodes)
        {
            nodes = null;
            try
            {
                nodes = DBTable.Select<Node>(context, "SELECT * FROM TBNode WHERE ParentID = @0 ORDER BY ID", parentID);
            }
            catch (Exception ex)
            {
                LogWriter.Instance.WriteToLog(ex);
            }
            return nodes != null;
        }

        /// <summary>
        /// Writes the node's columns; false when it is not there. A name the node has in a language
        /// is no rename; another name replaces its names in every language.
        /// </summary>
        public static bool Update(ConfigdataEntities context, Node node)
        {
            try
            {
                DBTable.SelectInto(context, node, "SELECT Name FROM TBNode WHERE ID = @0 AND @1 IN (SELECT Name FROM TBNodeName WHERE ID = @0)", node.ID, node.Name);
                DBTable.Execute(context, "DELETE FROM TBNodeName WHERE ID = @0 AND NOT EXISTS (SELECT * FROM TBNode WHERE ID = @0 AND Name = @1)", node.ID, node.Name);
                return DBTable.Node.Update(context, node);
            }
            catch (Exception ex)
            {
                LogWriter.Instance.WriteToLog(ex);
                return false;
            }
        }

        /// <summary>
        /// Deletes the node and the nodes under it, with their settings and names.
        /// </summary>
        public static bool Delete(ConfigdataEntities context, long id)
        {
            try
            {
                using (SqliteTransaction transaction = context.Connection.BeginTransaction())
                {
                    foreach (Node node in DBTable.Select<Node>(context, SubSql + "SELECT ID FROM Sub", id))
                    {
                        DBTable.Execute(context, "DELETE FROM TBNodeName WHERE ID = @0; DELETE FROM TBTest WHERE ID = @0; DELETE FROM TBNode WHERE ID = @0", node.ID);
                    }
                    transaction.Commit();
                }
                return true;
            }
            catch (Exception ex)
            {
                LogWriter.Instance.WriteToLog(ex);
                return false;
            }
        }
    }
}
