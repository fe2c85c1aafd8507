/*
 * Roles folder. After the directory children from DirectoryItemDataModel, it appends one
 * RoleItemDataModel per role returned by the service, with role names asked for in this node's
 * lcid. The role list is not tied to RefID, so every roles folder shows the same roles.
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
    public class RolesItemDataModel : DirectoryItemDataModel
    {
        public RolesItemDataModel(Node node = null, NavigationItemDataModel parent = null, bool lazyLoadChildren = true
            , long lcid = 2052)
            : base(node, parent, lazyLoadChildren, lcid)
        {
        }

        protected override void LoadChildren()
        {
            base.LoadChildren();

            ObservableCollection<Role> roleList = null;

            // The error code is dropped; a failed call is only seen as a null list, which adds
            // nothing.
            TestServiceExecutor.Execute(delegate(TestServiceClient client)
            {
                client.GetRoleList(out roleList, this.lcid);
            });

            if ((roleList != null) && (roleList.Count > 0))
            {
                this.childNodes.AddRange(roleList);

                foreach (Node role in roleList)
                {
                    this.children.Add(new RoleItemDataModel(role, this));
                }
            }
        }
    }
}
