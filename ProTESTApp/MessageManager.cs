using System;
using System.Collections.Generic;
using System.Windows.Threading;
using MelviRix.Message;
using MelviRix.Platform;
using MelviRix.Test.Base;
using MelviRix.Test.Navigation;
using MelviRix.TestServer;

namespace ProTESTApp
{
    /// <summary>
    /// Reads the server's instant messages from the login on, once a second, and refreshes the
    /// navigator's node each names: a test's status (its node when it was changed), a folder's or
    /// project's node, a device's node and the device list. A folder, project, test or device
    /// created or deleted reloads its parent's children (a device's: the device list too).
    /// </summary>
    public class MessageManager
    {
        private readonly Navigator navigator;
        private readonly DispatcherTimer timer = new DispatcherTimer() { Interval = TimeSpan.FromSeconds(1) };
        private DateTime startTime;

        /// <summary>
        /// The number of the next message; -1 before the first, which is read by time.
        /// </summary>
        private long nextNo = -1;

        public MessageManager(Navigator navigator)
        {
            this.navigator = navigator;
            timer.Tick += (sender, e) => GetInstantMessage();
        }

        /// <summary>
        /// localTime: the client's time of the login; serverTimeDiff: the server's clock less the
        /// client's. (nonAdmin: no message list is shown; every message refreshes the tree.)
        /// </summary>
        public void Setup(DateTime localTime, TimeSpan serverTimeDiff, bool nonAdmin)
        {
            startTime = localTime + serverTimeDiff;
            nextNo = -1;
            timer.Start();
        }

        public void Stop()
        {
            timer.Stop();
        }

        private void GetInstantMessage()
        {
            List<InstantMessage> messages = null;
            long startNo = nextNo;
            ErrorCode result = TestServiceExecutor.Execute((TestServiceClient client) =>
            {
                if (startNo < 0)
                {
                    client.GetInstantMessageByTime(startTime, out messages);
                }
                else
                {
                    client.GetInstantMessage(startNo, -1, out messages);
                }
            });

            if ((result == ErrorCode.None) && (messages != null))
            {
                foreach (InstantMessage message in messages)
                {
                    nextNo = message.MessageNo + 1;
                    Refresh(message);
                }
            }
        }

        private void Refresh(InstantMessage message)
        {
            Node node = null;
            switch (message.Code)
            {
                // the new node is in no tree yet: the server's node tells its parent
                case InstantMessageCode.IMCreateFolder:
                case InstantMessageCode.IMCreateProject:
                case InstantMessageCode.IMCreateTest:
                    TestServiceExecutor.Execute((TestServiceClient client) => client.GetNode(message.ObjectID, out node));
                    if (node != null)
                    {
                        navigator.UpdateDataModel(node.ParentType, node.ParentID, true, "Home");
                    }
                    return;
                case InstantMessageCode.IMDeleteFolder:
                    navigator.ReloadParentDataModel((long)NodeType.TestFolder, message.ObjectID, "Home");
                    return;
                case InstantMessageCode.IMDeleteProject:
                    navigator.ReloadParentDataModel((long)NodeType.Project, message.ObjectID, "Home");
                    return;
                case InstantMessageCode.IMDeleteTest:
                    navigator.ReloadParentDataModel((long)NodeType.TestNode, message.ObjectID, "Home");
                    return;
                // a device keeps the folder it was created in
                case InstantMessageCode.IMCreateDevice:
                    DeviceSetting device = null;
                    TestServerDataModel.DataModel.RefreshDeviceList();
                    TestServiceExecutor.Execute((TestServiceClient client) => client.GetDevice(message.ObjectID, out device));
                    if (device != null)
                    {
                        navigator.UpdateDataModel(device.ParentType, device.ParentID, true, "Home");
                    }
                    return;
                case InstantMessageCode.IMDeleteDevice:
                    TestServerDataModel.DataModel.RefreshDeviceList();
                    navigator.ReloadParentDataModel((long)NodeType.Device, message.ObjectID, "Home");
                    return;
            }

            switch (message.Type)
            {
                case InstantMessageType.Test:
                    if (message.Code == InstantMessageCode.IMUpdateTest)
                    {
                        navigator.UpdateDataModel((long)NodeType.TestNode, message.ObjectID, true, "Home");
                    }
                    else
                    {
                        navigator.ReloadDataModel((long)NodeType.TestNode, message.ObjectID, "Home");
                    }
                    break;
                case InstantMessageType.Folder:
                    navigator.UpdateDataModel((long)NodeType.TestFolder, message.ObjectID, true, "Home");
                    break;
                case InstantMessageType.Project:
                    navigator.UpdateDataModel((long)NodeType.Project, message.ObjectID, true, "Home");
                    break;
                case InstantMessageType.Device:
                    TestServerDataModel.DataModel.RefreshDeviceList();
                    navigator.UpdateDataModel((long)NodeType.Device, message.ObjectID, true, "Home");
                    break;
            }
        }
    }
}
