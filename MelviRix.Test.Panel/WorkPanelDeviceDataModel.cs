using MelviRix.Test.Base;
using System.Collections.Generic;

namespace MelviRix.Test.Panel
{
    /// <summary>
    /// Adds the owner's name to the general work-panel data of a device.
    /// </summary>
    class WorkPanelDeviceDataModel : WorkPanelDataModel
    {
        public string OwnerName { get; private set; }

        public WorkPanelDeviceDataModel(IServerDataModel serverDataModel, Node node, List<Node> subNodes, WorkPanelMode mode, string ownerName)
            : base(serverDataModel, node, mode)
        {
            this.OwnerName = ownerName;
        }
    }
}
