using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Controls;
using MelviRix.Test.Base;

namespace MelviRix.Test.Panel
{
    /// <summary>
    /// Shows the work panel of a node: a new panel of the first kind that takes the node's type
    /// and the mode, set up and opened. A panel's Close empties it; every event of the panel is
    /// handed on through PanelEvent.
    /// </summary>
    public class WorkPanelSelector : ContentControl
    {
        private static readonly Func<IWorkPanel>[] panels = { () => new WorkPanelDevice() };

        private IWorkPanel current;

        public event PanelEventHandler PanelEvent;

        public void ShowPanel(IServerDataModel serverDataModel, Node node, List<Node> subNodes, WorkPanelMode mode)
        {
            if (current != null)
            {
                if (!current.CanClose())
                {
                    return;
                }
                current.Close();
            }

            current = panels.Select(make => make()).FirstOrDefault(p => p.IsSupportedNodeType(node.Type) && p.IsSupportedPanelMode(mode));
            this.Content = current;
            if (current != null)
            {
                current.Setup(serverDataModel, node, subNodes, mode, OnPanelEvent);
                current.Open();
            }
        }

        private void OnPanelEvent(object sender, WorkPanelEventType type, Node node)
        {
            if (type == WorkPanelEventType.Close && sender == current)
            {
                current.Close();
                current = null;
                this.Content = null;
            }

            PanelEvent?.Invoke(sender, type, node);
        }
    }
}
