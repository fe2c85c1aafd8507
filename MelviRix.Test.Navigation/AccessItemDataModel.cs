/*
 * Builds an access node's children from the directory list the test service returns for this
 * node's RefID. Users folders become UsersItemDataModel and roles folders become
 * RolesItemDataModel, and the user given to the constructor is handed down to the users folder.
 * Because base.LoadChildren is not called, the directory loading of DirectoryItemDataModel does
 * not run for this node.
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
    public class AccessItemDataModel : DirectoryItemDataModel
    {
        /// <summary>
        /// Kept only to pass on to UsersItemDataModel, which checks its permissions when filtering
        /// the user list.
        /// </summary>
        private User user;

        public AccessItemDataModel(Node node = null, User user = null, NavigationItemDataModel parent = null, bool lazyLoadChildren = true
            , long lcid = 2052)
            : base(node, parent, lazyLoadChildren, lcid)
        {
            this.user = user;
        }

        protected override void LoadChildren()
        {
            List<TestDirectory> dirList = null;

            ErrorCode rc = TestServiceExecutor.Execute(delegate(TestServiceClient client)
            {
                client.GetDirectoryList(node.RefID, out dirList, lcid);
            });

            // A failed call, a null list or an empty list leaves both child collections untouched.
            if ((rc == ErrorCode.None) && (dirList != null) && (dirList.Count > 0))
            {
                // childNodes receives every returned directory, but children only gets the two
                // folder types, so the two collections can differ in length.
                this.childNodes.AddRange(dirList);

                foreach (TestDirectory dir in dirList)
                {
                    if (dir.Type == (long)NodeType.UsersFolder)
                    {
                        this.children.Add(new UsersItemDataModel(dir, this.user, this, true, this.lcid));
                    }
                    else if (dir.Type == (long)NodeType.RolesFolder)
                    {
                        this.children.Add(new RolesItemDataModel(dir, this, true, this.lcid));
                    }
                }
            }
        }
    }
}
