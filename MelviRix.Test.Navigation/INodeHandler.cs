using System.Collections.Generic;
using MelviRix.Test.Base;

namespace MelviRix.Test.Navigation
{
    /// <summary>
    /// A plug-in's node type: its icon, its nodes, the folders and nodes under one, deletion.
    /// A type of sub-folder or sub-node above zero means it has them.
    /// </summary>
    public interface INodeHandler
    {
        string GetNodeImageUri();

        Node GetNode(long nodeID);

        long GetSubFolderType();

        List<Node> GetSubFolderNodes(long parentRefID, long subFolderType);

        long GetSubNodeType();

        List<Node> GetSubNodes(long parentRefID);

        bool DeleteNode(long id);
    }
}
