/*
 * Folder node that adds nothing to DirectoryItemDataModel; every constructor argument is forwarded
 * unchanged, so loading and reload behave as for a plain directory.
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
    public class SearchItemDataModel : DirectoryItemDataModel
    {
        public SearchItemDataModel(Node node = null, NavigationItemDataModel parent = null, bool lazyLoadChildren = true
            , long lcid = 2052)
            : base(node, parent, lazyLoadChildren, lcid)
        {
        }
    }
}
