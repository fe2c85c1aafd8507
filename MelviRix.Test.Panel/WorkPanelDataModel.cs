using MelviRix.Test.Base;

namespace MelviRix.Test.Panel
{
    /// <summary>
    /// What every work panel works on: the server's data, its node and its mode.
    /// </summary>
    public class WorkPanelDataModel
    {
        public IServerDataModel ServerDataModel { get; private set; }

        public Node Node { get; private set; }

        public WorkPanelMode PanelMode { get; private set; }

        public WorkPanelDataModel(IServerDataModel serverDataModel, Node node, WorkPanelMode mode)
        {
            this.ServerDataModel = serverDataModel;
            this.Node = node;
            this.PanelMode = mode;
        }
    }
}
