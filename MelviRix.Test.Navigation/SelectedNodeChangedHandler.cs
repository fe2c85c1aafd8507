/*
 * Callback for a change of tree selection, given the new node, its sub-nodes and the previously
 * selected node.
 */
using System.Collections.Generic;
using System.Xaml;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Threading;
using MelviRix.Test.Base;

namespace MelviRix.Test.Navigation
{
    public delegate void SelectedNodeChangedHandler(Node node, List<Node> subNodes, Node preSelectedNode);
}
