/*
 * Tree leaf for a single role with no loading or refresh of its own; the lazy-load argument is
 * ignored, so the base always gets false and lcid 2052.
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
    public class RoleItemDataModel : NavigationItemDataModel
    {
        public RoleItemDataModel(Node node = null, NavigationItemDataModel parent = null, bool lazyLoadChildren = true)
            : base(node, parent, false, 2052)
        {
        }
    }
}
