/*
 * Tree node whose icon, refresh and children come from an INodeHandler, which NodeHandlerFactory
 * picks by the node's Type. On expansion it runs the base load, then adds the handler's
 * sub-folders and then its sub-nodes, each wrapped again as CustomItemDataModel so the same
 * handler lookup repeats further down the tree. On a matching reload request it asks the handler
 * for a fresh node by ID. lcid is fixed at 2052.
 */
using System;
using System.Collections.Generic;
using System.Xaml;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Threading;
using MelviRix.Test.Base;
using MelviRix.TestServer;

namespace MelviRix.Test.Navigation
{
    public class CustomItemDataModel : NavigationItemDataModel
    {
        /// <summary>
        /// Returns an empty string when no handler is registered for the node's type.
        /// </summary>
        public String NodeImagePath
        {
            get
            {
                INodeHandler handler = GetHandler();
                String nodeImagePath = "";

                if (handler != null)
                {
                    nodeImagePath = handler.GetNodeImageUri();
                }

                return nodeImagePath;
            }
        }

        public CustomItemDataModel(Node node = null, NavigationItemDataModel parent = null, bool lazyLoadChildren = true)
            : base(node, parent, lazyLoadChildren, 2052)
        {
        }

        public override void UpdateDataModel(long nodeType, long nodeID, bool reload = false)
        {
            if (IsMatched(nodeType, nodeID) && (reload == true))
            {
                INodeHandler handler = GetHandler();
                if (handler != null)
                {
                    // Unlike the other item models, Name is raised only when the handler actually
                    // returned a node; a null result changes nothing.
                    Node n = handler.GetNode(nodeID);
                    if (n != null)
                    {
                        this.node = n;

                        // Name is a property of the Node, not the CustomItemDataModel, 
                        // so we need to notify the UI here to update the name.
                        this.OnPropertyChanged("Name");
                    }
                }
            }

            base.UpdateDataModel(nodeType, nodeID, reload);
        }

        protected override void LoadChildren()
        {
            base.LoadChildren();

            INodeHandler handler = GetHandler();
            
            // Sub-folders are fetched only when the handler reports a positive sub-folder type,
            // and that same type is passed back into GetSubFolderNodes; zero or below means the
            // node has none.
            if ((handler != null) && (handler.GetSubFolderType() > 0))
            {
                List<Node> subFolders = null;
                subFolders = handler.GetSubFolderNodes(node.RefID, handler.GetSubFolderType());

                if ((subFolders != null) && (subFolders.Count > 0))
                {
                    this.childNodes.AddRange(subFolders);

                    foreach (Node n in subFolders)
                    {
                        this.children.Add(new CustomItemDataModel(n, this));
                    }
                }
            }

            // Checked independently of sub-folders, so both kinds can be added, folders first,
            // then sub-nodes.
            if ((handler != null) && (handler.GetSubNodeType() > 0))
            {
                List<Node> subNodes = null;

                subNodes = handler.GetSubNodes(node.RefID);

                if ((subNodes != null) && (subNodes.Count > 0))
                {
                    this.childNodes.AddRange(subNodes);

                    foreach (Node n in subNodes)
                    {
                        this.children.Add(new CustomItemDataModel(n, this));
                    }
                }
            }
        }

        /// <summary>
        /// Resolved again on every call from the current node.Type, so after UpdateDataModel swaps
        /// the node, a different handler may apply.
        /// </summary>
        protected INodeHandler GetHandler()
        {
            return NodeHandlerFactory.GetHandler(node.Type);
        }
    }
}
