using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using MelviRix.Test.Base;
using MelviRix.TestServer;

namespace MelviRix.Test.Navigation
{
    /// <summary>
    /// Tree item of the navigator for one node. Its children load on the first expand when
    /// lazyLoadChildren is set, else at once; a reload of a loaded item clears and loads them
    /// again, one not expanded yet loads them when it is.
    /// </summary>
    public class NavigationItemDataModel : INotifyPropertyChanged
    {
        /// <summary>
        /// Stands in the children of an item not loaded yet, so that the tree shows it can expand.
        /// </summary>
        private static readonly NavigationItemDataModel placeholder = new NavigationItemDataModel(null, null, false, 2052);

        protected Node node;
        protected NavigationItemDataModel parent;
        protected long lcid;
        protected ObservableCollection<NavigationItemDataModel> children = new ObservableCollection<NavigationItemDataModel>();
        protected List<Node> childNodes = new List<Node>();

        private bool loaded;
        private bool isExpanded;

        public event PropertyChangedEventHandler PropertyChanged;

        public Node Node
        {
            get { return node; }
        }

        public string Name
        {
            get { return (node != null) ? node.Name : ""; }
        }

        public ObservableCollection<NavigationItemDataModel> Children
        {
            get { return children; }
        }

        /// <summary>
        /// The nodes of the children, handed on with a selection.
        /// </summary>
        public List<Node> ChildNodes
        {
            get { return childNodes; }
        }

        public bool IsExpanded
        {
            get { return isExpanded; }
            set
            {
                isExpanded = value;
                if (value && !loaded)
                {
                    Load();
                }
                OnPropertyChanged("IsExpanded");
            }
        }

        public NavigationItemDataModel(Node node, NavigationItemDataModel parent, bool lazyLoadChildren, long lcid)
        {
            this.node = node;
            this.parent = parent;
            this.lcid = lcid;

            if (lazyLoadChildren)
            {
                children.Add(placeholder);
            }
            else
            {
                Load();
            }
        }

        /// <summary>
        /// The navigator's root items: the folders under the root (node 1) that it shows, the Test
        /// folder, the devices, benches and access folders. The user decides which users the
        /// access folder lists.
        /// </summary>
        public static List<NavigationItemDataModel> MakeRootItems(User user, long lcid)
        {
            List<TestDirectory> dirList = null;
            List<NavigationItemDataModel> items = new List<NavigationItemDataModel>();

            TestServiceExecutor.Execute(delegate(TestServiceClient client)
            {
                client.GetDirectoryList((long)NodeType.Root, out dirList, lcid);
            });

            foreach (TestDirectory dir in dirList ?? new List<TestDirectory>())
            {
                switch ((NodeType)dir.Type)
                {
                    case NodeType.TestFolder:
                        items.Add(new DirectoryItemDataModel(dir, null, true, lcid));
                        break;
                    case NodeType.DevicesFolder:
                        items.Add(new DevicesItemDataModel(dir, null, true, lcid));
                        break;
                    case NodeType.BenchesFolder:
                        items.Add(new BenchesItemDataModel(dir, null, true, lcid));
                        break;
                    case NodeType.AccessFolder:
                        items.Add(new AccessItemDataModel(dir, user, null, true, lcid));
                        break;
                }
            }

            return items;
        }

        public bool IsMatched(long nodeType, long nodeID)
        {
            return (node != null) && (node.Type == nodeType) && (node.ID == nodeID);
        }

        /// <summary>
        /// On a matching reload the children are loaded again; the call then goes on to the
        /// children.
        /// </summary>
        public virtual void UpdateDataModel(long nodeType, long nodeID, bool reload = false)
        {
            if (IsMatched(nodeType, nodeID) && reload && loaded)
            {
                Load();
            }

            foreach (NavigationItemDataModel child in children.ToList())
            {
                child.UpdateDataModel(nodeType, nodeID, reload);
            }
        }

        public virtual void ReloadDataModel(long nodeType, long nodeID)
        {
            foreach (NavigationItemDataModel child in children.ToList())
            {
                child.ReloadDataModel(nodeType, nodeID);
            }
        }

        /// <summary>
        /// A loaded item that holds the node of this type and ID among its children (a deleted
        /// node) loads them again; the call then goes on to the children.
        /// </summary>
        public void ReloadParentDataModel(long nodeType, long nodeID)
        {
            if (loaded && children.Any(child => child.IsMatched(nodeType, nodeID)))
            {
                Load();
            }

            foreach (NavigationItemDataModel child in children.ToList())
            {
                child.ReloadParentDataModel(nodeType, nodeID);
            }
        }

        protected virtual void LoadChildren()
        {
        }

        protected void OnPropertyChanged(string propertyName)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }

        private void Load()
        {
            children.Clear();
            childNodes.Clear();
            LoadChildren();
            loaded = true;
        }
    }
}
