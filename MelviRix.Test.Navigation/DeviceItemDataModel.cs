/*
 * Tree leaf for one device setting. Its icon marks the device as abnormal once its valid time has
 * passed. On a matching reload it fetches the device again by ID and raises Name. Children are
 * never lazy-loaded, and lcid is fixed at 2052.
 */
using System;
using System.Xaml;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Media;
using System.Windows.Threading;
using MelviRix.Test.Base;
using MelviRix.TestServer;

namespace MelviRix.Test.Navigation
{
    public class DeviceItemDataModel : NavigationItemDataModel
    {
        /// <summary>
        /// Read from the first merged resource dictionary each time the property is evaluated.
        /// "device_16" is the default, and a node that is not a DeviceSetting also gets it.
        /// Example: a ValidTime of yesterday is earlier than DateTime.Now (local time), so
        /// "device_abnormal_16" is returned.
        /// </summary>
        public ImageSource NodeImage
        {
            get
            {
                DeviceSetting dev = this.node as DeviceSetting;

                ImageSource nodeImage =
                    ((ImageBrush)Application.Current.Resources.MergedDictionaries[0]["device_16"]).ImageSource;

                if (dev != null)
                {
                    if (dev.ValidTime < DateTime.Now)
                    {
                        nodeImage =
                            ((ImageBrush)Application.Current.Resources.MergedDictionaries[0]["device_abnormal_16"]).ImageSource;
                    }
                }

                return nodeImage;
            }
        }

        public DeviceItemDataModel(Node node = null, NavigationItemDataModel parent = null, bool lazyLoadChildren = true)
            : base(node, parent, false, 2052)
        {
        }

        public override void UpdateDataModel(long nodeType, long nodeID, bool reload = false)
        {
            if (IsMatched(nodeType, nodeID) && (reload == true))
            {
                DeviceSetting dev = null;

                TestServiceExecutor.Execute(delegate(TestServiceClient client)
                {
                    client.GetDevice(node.ID, out dev);
                });

                // A failed fetch leaves dev null and keeps the old node, but Name is still raised.
                if (dev != null)
                {
                    this.node = dev;
                }

                // Name is a property of the DeviceSetting, not the DeviceItemDataModel, 
                // so we need to notify the UI here to update the name.
                this.OnPropertyChanged("Name");
            }

            base.UpdateDataModel(nodeType, nodeID, reload);
        }
    }
}
