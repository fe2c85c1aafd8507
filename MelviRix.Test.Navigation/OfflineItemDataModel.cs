/*
 * Folder node identical to DirectoryItemDataModel except that lazyLoadChildren defaults to false;
 * all arguments are forwarded unchanged.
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
    public class OfflineItemDataModel : DirectoryItemDataModel
    {
        public OfflineItemDataModel(Node node = null, NavigationItemDataModel parent = null, bool lazyLoadChildren = false
            , long lcid = 2052)
            : base(node, parent, lazyLoadChildren, lcid)
        {
        }
    }
}
