/*
 * Folder node for benches. After the directory children loaded by DirectoryItemDataModel, it
 * appends one BenchItemDataModel per bench from the test service's bench list. The call takes no
 * RefID, so every instance of this folder shows the same benches.
 */
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Xaml;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Threading;
using MelviRix.Test.Base;
using MelviRix.TestServer;

namespace MelviRix.Test.Navigation
{
    public class BenchesItemDataModel : DirectoryItemDataModel
    {
        public BenchesItemDataModel(Node node = null, NavigationItemDataModel parent = null, bool lazyLoadChildren = true
            , long lcid = 2052)
            : base(node, parent, lazyLoadChildren, lcid)
        {
        }

        protected override void LoadChildren()
        {
            base.LoadChildren();

            ObservableCollection<BenchSetting> benchList = null;

            // The returned error code is ignored; a failed call shows only as a null list, which
            // adds nothing.
            TestServiceExecutor.Execute(delegate(TestServiceClient client)
            {
                client.GetBenchList(out benchList);
            });

            if ((benchList != null) && (benchList.Count > 0))
            {
                this.childNodes.AddRange(benchList);

                foreach (Node bench in benchList)
                {
                    this.children.Add(new BenchItemDataModel(bench, this));
                }
            }
        }
    }
}
