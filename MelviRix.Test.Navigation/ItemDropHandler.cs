/*
 * Callback types for dragging and dropping in the navigation tree: predicates that ask whether a
 * node may be changed or dropped on, and a drop callback that gets the source and destination
 * nodes, their parents and the kind of move.
 */
using System;
using System.Xaml;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Threading;
using MelviRix.Test.Base;
namespace MelviRix.Test.Navigation
{
    public delegate Boolean CanChangeNodeHandler(Node node);

    public delegate Boolean CanDropNodeHandler(Node node);

    public enum ItemDropActions
    {
        None,
        ChangeOrder,
        ChangeProjectParent
    }

    public delegate void DropNodeHandler(Node srcNode, Node srcParentNode, Node dstNode, Node dstParentNode, ItemDropActions action);
}
