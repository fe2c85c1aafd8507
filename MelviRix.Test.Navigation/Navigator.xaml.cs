using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using MelviRix.Test.Base;

namespace MelviRix.Test.Navigation
{
    /// <summary>
    /// The server's tree: one TreeView per tree name ("Home": the Test folder, the devices,
    /// benches and access folders). A selection is told to the owner through SelectedNodeChanged.
    /// </summary>
    public partial class Navigator : UserControl
    {
        public SelectedNodeChangedHandler SelectedNodeChanged { get; set; }

        private readonly Dictionary<string, TreeView> trees;

        public Navigator()
        {
            InitializeComponent();
            trees = new Dictionary<string, TreeView>() { { "Home", Home } };
        }

        /// <summary>
        /// Builds the tree of the logged-in user, the names in the language lcid.
        /// </summary>
        public void Setup(User user, long lcid)
        {
            Home.ItemsSource = NavigationItemDataModel.MakeRootItems(user, lcid);
        }

        public void Clear()
        {
            Home.ItemsSource = null;
        }

        /// <summary>
        /// Refetches the node of this type and ID in the tree; with reload its children too.
        /// </summary>
        public void UpdateDataModel(long nodeType, long nodeID, bool reload, string treeName)
        {
            foreach (NavigationItemDataModel item in Items(treeName))
            {
                item.UpdateDataModel(nodeType, nodeID, reload);
            }
        }

        /// <summary>
        /// Refreshes the status of the node of this type and ID in the tree.
        /// </summary>
        public void ReloadDataModel(long nodeType, long nodeID, string treeName)
        {
            foreach (NavigationItemDataModel item in Items(treeName))
            {
                item.ReloadDataModel(nodeType, nodeID);
            }
        }

        /// <summary>
        /// Reloads the children of the item in the tree that holds the node of this type and ID.
        /// </summary>
        public void ReloadParentDataModel(long nodeType, long nodeID, string treeName)
        {
            foreach (NavigationItemDataModel item in Items(treeName))
            {
                item.ReloadParentDataModel(nodeType, nodeID);
            }
        }

        private IEnumerable<NavigationItemDataModel> Items(string treeName)
        {
            TreeView tree;
            if (trees.TryGetValue(treeName, out tree) && tree.ItemsSource != null)
            {
                return tree.ItemsSource.Cast<NavigationItemDataModel>().ToList();
            }
            return new NavigationItemDataModel[0];
        }

        private void OnSelectedItemChanged(object sender, RoutedPropertyChangedEventArgs<object> e)
        {
            NavigationItemDataModel item = e.NewValue as NavigationItemDataModel;
            NavigationItemDataModel preItem = e.OldValue as NavigationItemDataModel;

            if ((SelectedNodeChanged != null) && (item != null) && (item.Node != null))
            {
                SelectedNodeChanged(item.Node, item.ChildNodes, (preItem != null) ? preItem.Node : null);
            }
        }
    }
}
