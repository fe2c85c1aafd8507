/*
 * Users folder. After the directory children from DirectoryItemDataModel, it fetches every user
 * and drops the all-users entry. When the user passed in holds MANAGE_ACCESS, it also drops the
 * administrator. The remaining users are shown as UserItemDataModel.
 */
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Xaml;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Threading;
using MelviRix.Test.Base;
using MelviRix.TestServer;

namespace MelviRix.Test.Navigation
{
    public class UsersItemDataModel : DirectoryItemDataModel
    {
        private User user;

        public UsersItemDataModel(Node node = null, User user = null, NavigationItemDataModel parent = null, bool lazyLoadChildren = true
            , long lcid = 2052)
            : base(node, parent, lazyLoadChildren, lcid)
        {
            this.user = user;
        }

        protected override void LoadChildren()
        {
            base.LoadChildren();

            ObservableCollection<User> userList = null;

            TestServiceExecutor.Execute(delegate(TestServiceClient client)
            {
                client.GetUserList(out userList);
            });

            if (userList != null)
            {
                // Remove All user
                userList.Remove(
                    userList.Where(
                        u => u.ID == User.AllUserID
                    ).First()
                );

                // Skipped when no user was given. Otherwise only the first user with IsAdmin is
                // removed, and at least one admin must be present for First() to succeed.
                if ((this.user != null) && this.user.IsPermitted(PermissionType.MANAGE_ACCESS))
                {
                    // Remove Administrator
                    userList.Remove(
                        userList.Where(
                            u => (u.IsAdmin == true)
                        ).First()
                    );
                }
            }

            // Counted after the removals, so a list that held only the removed entries adds no
            // children.
            if ((userList != null) && (userList.Count > 0))
            {
                this.childNodes.AddRange(userList);

                foreach (Node usr in userList)
                {
                    this.children.Add(new UserItemDataModel(usr, this));
                }
            }
        }
    }
}
