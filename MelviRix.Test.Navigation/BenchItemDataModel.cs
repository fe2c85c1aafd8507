/*
 * Tree leaf for one bench setting. On a matching reload it fetches the bench again by node ID,
 * swaps it in as the node and raises Name, then defers to the base class. Children are never
 * lazy-loaded: the base always receives false whatever the caller passes, and lcid is fixed at
 * 2052.
 */
using System.Xaml;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Threading;
using MelviRix.Test.Base;
using MelviRix.TestServer;

namespace MelviRix.Test.Navigation
{
    public class BenchItemDataModel : NavigationItemDataModel
    {
        public BenchItemDataModel(Node node = null, NavigationItemDataModel parent = null, bool lazyLoadChildren = true)
            : base(node, parent, false, 2052)
        {
        }

        public override void UpdateDataModel(long nodeType, long nodeID, bool reload = false)
        {
            if (IsMatched(nodeType, nodeID) && (reload == true))
            {
                BenchSetting bench = null;

                TestServiceExecutor.Execute(delegate(TestServiceClient client)
                {
                    client.GetBench(node.ID, out bench);
                });

                // If the fetch fails, bench stays null and the old node is kept, yet Name is still
                // raised below.
                if (bench != null)
                {
                    this.node = bench;
                }

                // Name is a property of the BenchSetting, not the BenchItemDataModel, 
                // so we need to notify the UI here to update the name.
                this.OnPropertyChanged("Name");
            }

            base.UpdateDataModel(nodeType, nodeID, reload);
        }
    }
}
