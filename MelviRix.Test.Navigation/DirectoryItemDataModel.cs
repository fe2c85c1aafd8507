/*
 * Generic folder node. On a matching reload it fetches its TestDirectory again in the current
 * lcid. On expansion it fetches the full sub-node list for RefID first, then fetches
 * sub-directories and projects, wraps them and strikes each from that list. Whatever is left is
 * shown only if a node handler exists for its type. Most folder classes here derive from this one
 * and call base.LoadChildren first, so these children come before theirs.
 */
using System;
using System.Collections.Generic;
using System.Xaml;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Threading;
using MelviRix.Message;
using MelviRix.Test.Base;
using MelviRix.TestServer;

namespace MelviRix.Test.Navigation
{
    public class DirectoryItemDataModel : NavigationItemDataModel
    {
        public DirectoryItemDataModel(Node node = null, NavigationItemDataModel parent = null, bool lazyLoadChildren = true, long lcid = 2052)
            : base(node, parent, lazyLoadChildren, lcid)
        {
        }

        public override void UpdateDataModel(long nodeType, long nodeID, bool reload = false)
        {
            if (IsMatched(nodeType, nodeID) && (reload == true))
            {
                TestDirectory dir = null;

                TestServiceExecutor.Execute(delegate(TestServiceClient client)
                {
                    client.GetDirectory(node.ID, out dir, lcid);
                });

                if (dir != null)
                {
                    this.node = dir;
                }

                // Name is a property of the TestDirectory, not the DirectoryItemDataModel, 
                // so we need to notify the UI here to update the name.
                this.OnPropertyChanged("Name");
            }

            base.UpdateDataModel(nodeType, nodeID, reload);
        }

        protected override void LoadChildren()
        {
            base.LoadChildren();

            List<Node> nodeList = null;

            ErrorCode rc = TestServiceExecutor.Execute(delegate(TestServiceClient client)
            {
                client.GetSubNodes(node.RefID, out nodeList);
            });

            // Nothing is loaded unless the generic sub-node list is non-empty; an empty folder
            // skips the directory and project calls as well.
            if ((rc == ErrorCode.None) && (nodeList != null) && (nodeList.Count > 0))
            {
                // Sub directories
                List<TestDirectory> dirList = null;

                rc = TestServiceExecutor.Execute(delegate(TestServiceClient client)
                {
                    client.GetDirectoryList(node.RefID, out dirList, lcid);
                });

                if ((rc == ErrorCode.None) && (dirList != null) && (dirList.Count > 0))
                {
                    this.childNodes.AddRange(dirList);

                    foreach (TestDirectory dir in dirList)
                    {
                        // A directory whose type has a registered handler becomes
                        // CustomItemDataModel; otherwise it is a plain DirectoryItemDataModel with
                        // lazy loading and this node's lcid.
                        INodeHandler handler = NodeHandlerFactory.GetHandler(dir.Type);
                        if (handler != null)
                        {
                            this.children.Add(new CustomItemDataModel(dir, this));
                        }
                        else
                        {
                            this.children.Add(new DirectoryItemDataModel(dir, this, true, lcid));
                        }
                    }
                }

                // Matching is by RefID, not ID. Example: nodeList RefIDs 5, 6, 7 and dirList RefID
                // 6 leave 5 and 7 for the later passes.
                if (dirList != null)
                {
                    nodeList.RemoveAll(n => dirList.Exists(dir => dir.RefID == n.RefID));
                }

                // Sub projects
                List<TestNode> testList = null;

                // A failed directory call leaves rc non-zero, so projects are skipped and only
                // handler-backed leftovers are added.
                if (rc == ErrorCode.None)
                {
                    rc = TestServiceExecutor.Execute(delegate(TestServiceClient client)
                    {
                        client.GetProjectList(node.RefID, out testList);
                    });
                }

                if ((rc == ErrorCode.None) && (testList != null) && (testList.Count > 0))
                {
                    this.childNodes.AddRange(testList);

                    foreach (TestNode test in testList)
                    {
                        // A registered handler wins, then the Project type gives
                        // ProjectItemDataModel, and anything else gives TestItemDataModel.
                        INodeHandler handler = NodeHandlerFactory.GetHandler(test.Type);
                        if (handler != null)
                        {
                            this.children.Add(new CustomItemDataModel(test, this));
                        }
                        else if (test.Type == (long)NodeType.Project)
                        {
                            this.children.Add(new ProjectItemDataModel(test, this));
                        }
                        else
                        {
                            this.children.Add(new TestItemDataModel(test, this, false));
                        }
                    }
                }

                if (testList != null)
                {
                    nodeList.RemoveAll(n => testList.Exists(test => test.RefID == n.RefID));
                }

                // Leftovers without a handler are dropped. Here childNodes is filled one node at a
                // time, in step with children, unlike the earlier passes, which add whole lists.
                foreach (Node n in nodeList)
                {
                    INodeHandler handler = NodeHandlerFactory.GetHandler(n.Type);
                    if (handler != null)
                    {
                        this.children.Add(new CustomItemDataModel(n, this));
                        this.childNodes.Add(n);
                    }
                }
            }
        }
    }
}
