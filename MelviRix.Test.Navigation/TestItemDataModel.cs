/*
 * Tree leaf for a single test whose icon follows the run-status bits of its TestNode. It has two
 * refresh paths. UpdateDataModel with reload replaces the whole node and raises Name.
 * ReloadDataModel copies only status and start and end times into the existing node and raises
 * NodeImage, so the icon can track a running test without rebuilding the item. Both paths accept
 * either the node's own type or the generic NodeType.TestNode, together with an equal ID. Children
 * are never lazy-loaded.
 */
using System;
using System.Xaml;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Media;
using System.Windows.Threading;
using MelviRix.Message;
using MelviRix.Test.Base;
using MelviRix.TestServer;

namespace MelviRix.Test.Navigation
{
    public class TestItemDataModel : NavigationItemDataModel
    {
        /// <summary>
        /// The node must be a TestNode, since Status is read from it directly. Checks run in order:
        /// RUNNING gives the run icon, FINISHED with stop mode PAUSING gives the pause icon, and
        /// FINISHED alone gives the done icon. CANCELED gives the abnormal icon, and anything else
        /// gives the plain test icon. The pause check has to come before plain FINISHED, because a
        /// paused node also matches that test.
        /// </summary>
        public ImageSource NodeImage
        {
            get
            {
                var testNode = node as TestNode;

                if ((testNode.Status & TestRunStatus.MASK_BASEMODE) == TestRunStatus.RUNNING)
                {
                    return ((ImageBrush)Application.Current.Resources.MergedDictionaries[0]["test_run_16_100"]).ImageSource;
                }
                else if ((testNode.Status & TestRunStatus.MASK_BASEMODE) == TestRunStatus.FINISHED &&
                    (testNode.Status & TestRunStatus.MASK_STOPMODE) == TestRunStatus.PAUSING)
                {
                    return ((ImageBrush)Application.Current.Resources.MergedDictionaries[0]["test_pause_16_100"]).ImageSource;
                }
                else if ((testNode.Status & TestRunStatus.MASK_BASEMODE) == TestRunStatus.FINISHED)
                {
                    return ((ImageBrush)Application.Current.Resources.MergedDictionaries[0]["test_done_16_100"]).ImageSource;
                }
                else if ((testNode.Status & TestRunStatus.MASK_BASEMODE) == TestRunStatus.CANCELED)
                {
                    return ((ImageBrush)Application.Current.Resources.MergedDictionaries[0]["test_abnormal_16_100"]).ImageSource;
                }
                else
                {
                    return ((ImageBrush)Application.Current.Resources.MergedDictionaries[0]["test_16_100"]).ImageSource;
                }
            }
        }

        public TestItemDataModel(Node node = null, NavigationItemDataModel parent = null, bool lazyLoadChildren = true)
            : base(node, parent, false, 2052)
        {
        }

        public override void UpdateDataModel(long nodeType, long nodeID, bool reload = false)
        {
            // Uses its own type test instead of IsMatched, so a request for the generic TestNode
            // type with a matching ID also reloads.
            if ((((node.Type == nodeType) || ((long)NodeType.TestNode == nodeType)) && (node.ID == nodeID)) && (reload == true))
            {
                TestNode test = null;

                TestServiceExecutor.Execute(delegate(TestServiceClient client)
                {
                    client.GetTestNode(node.ID, out test);
                });

                // A failed fetch keeps the old node; Name is raised anyway.
                if (test != null)
                {
                    this.node = test;
                }

                // Name is a property of the TestNode, not the TestItemDataModel, 
                // so we need to notify the UI here to update the name.
                this.OnPropertyChanged("Name");
            }

            base.UpdateDataModel(nodeType, nodeID, reload);
        }

        public override void ReloadDataModel(long nodeType, long nodeID)
        {
            if ((node.Type == nodeType || (long)NodeType.TestNode == nodeType) && (node.ID == nodeID))
            {
                TestNode test = null;
                ErrorCode rc = TestServiceExecutor.Execute(delegate(TestServiceClient client)
                {
                    client.GetTestNode(node.ID, out test);
                });

                // Applied only when the call succeeds and returns a node. The fields are copied
                // into the existing object rather than replacing it, so the parent's childNodes
                // entry, which is the same object, sees the new status too.
                if ((rc == ErrorCode.None) && (test != null))
                {
                    TestNode n = node as TestNode;
                    n.Status = test.Status;
                    n.StartTime = test.StartTime;
                    n.EndTime = test.EndTime;
                    OnPropertyChanged("NodeImage");
                }
            }

            base.ReloadDataModel(nodeType, nodeID);
        }
    }
}
