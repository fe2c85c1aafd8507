/*
 * Project node. On expansion it fetches the project's tests by RefID, sorts them by OrderNo and
 * shows each as a TestItemDataModel. On a matching reload it fetches the project again as a
 * TestNode by ID and raises Name. lcid is fixed at 2052.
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
    public class ProjectItemDataModel : NavigationItemDataModel
    {
        public ProjectItemDataModel(Node node = null, NavigationItemDataModel parent = null, bool lazyLoadChildren = true)
            : base(node, parent, lazyLoadChildren, 2052)
        {
        }

        public override void UpdateDataModel(long nodeType, long nodeID, bool reload = false)
        {
            if (IsMatched(nodeType, nodeID) && (reload == true))
            {
                TestNode test = null;

                TestServiceExecutor.Execute(delegate(TestServiceClient client)
                {
                    client.GetTestNode(node.ID, out test);
                });

                // A failed fetch keeps the old node; Name is raised regardless.
                if (test != null)
                {
                    this.node = test;
                }

                // Name is a property of the TestNode, not the ProjectItemDataModel, 
                // so we need to notify the UI here to update the name.
                this.OnPropertyChanged("Name");
            }

            base.UpdateDataModel(nodeType, nodeID, reload);
        }

        protected override void LoadChildren()
        {
            base.LoadChildren();

            List<TestNode> settingList = null;

            ErrorCode rc = TestServiceExecutor.Execute(delegate(TestServiceClient client)
            {
                client.GetTestList(node.RefID, out settingList);
            });

            if ((rc == ErrorCode.None) && (settingList != null) && (settingList.Count > 0))
            {
                // Sorts in ascending OrderNo. Example: OrderNo 3, 1, 2 becomes 1, 2, 3. Ties
                // return 0 and List.Sort is not stable, so tests with equal OrderNo may come out
                // in any order.
                settingList.Sort((a, b) => {
                    if (a.OrderNo != b.OrderNo)
                    {
                        return (a.OrderNo < b.OrderNo) ? -1 : 1;
                    }
                    else
                    {
                        return 0;
                    }
                } );

                // Sorting happens first so that childNodes and children share the same order.
                this.childNodes.AddRange(settingList);

                foreach (Node test in settingList)
                {
                    // TestItemDataModel ignores the lazy-load argument and always passes false to
                    // its base.
                    this.children.Add(new TestItemDataModel(test, this));
                }
            }
        }
    }
}
