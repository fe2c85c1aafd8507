using System.Collections.Generic;
using MelviRix.Test.Base;

namespace MelviRix.Test.Panel
{
    /// <summary>
    /// A panel the work-panel selector shows for a node: it is asked whether it takes the node's
    /// type and the mode, then set up and opened.
    /// </summary>
    public interface IWorkPanel
    {
        void Open();

        void Close();

        void Setup(IServerDataModel serverDataModel, Node node, List<Node> subNodes, WorkPanelMode mode, PanelEventHandler panelEvent = null);

        bool IsSupportedNodeType(long nodeType);

        bool IsSupportedPanelMode(WorkPanelMode mode);

        bool IsSupportedSubType(string subType);

        bool CanClose();
    }

    /// <summary>
    /// What a panel tells its host: close it, or the node it created or changed was saved.
    /// </summary>
    public delegate void PanelEventHandler(object sender, WorkPanelEventType type, Node node);

    public enum WorkPanelEventType
    {
        Close,
        CreateSave,
        EditSave,
    }

    /// <summary>
    /// None shows no panel.
    /// </summary>
    public enum WorkPanelMode
    {
        None,
        Create,
        Edit,
        View,
    }
}
