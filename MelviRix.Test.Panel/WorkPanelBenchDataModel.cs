/*
 * Extends the work panel data model with its node seen as a bench setting and an owner name, both
 * set once at construction.
 */
using MelviRix.Test.Base;
using System.Collections.Generic;

namespace MelviRix.Test.Panel
{
    class WorkPanelBenchDataModel : WorkPanelDataModel
    {
        public BenchSetting benchSetting { get; private set; }

        public string OwnerName { get; private set; }

        public WorkPanelBenchDataModel(IServerDataModel serverDataModel, Node node, List<Node> subNodes, WorkPanelMode mode, string ownerName)
            : base(serverDataModel, node, mode)
        {
            // The as cast leaves benchSetting null when the node is not a BenchSetting, so callers
            // must check it.
            this.benchSetting = node as BenchSetting;
            this.OwnerName = ownerName;
        }

    }
}
