using System;
using System.Collections.ObjectModel;
using System.Linq;
using MelviRix.Log;
using MelviRix.Test.Base;
using MelviRix.Test.Logic;
using MelviRix.Test.Panel;
using Newtonsoft.Json.Linq;

namespace MelviRix.Test.Editor
{
    public static class TestConfigFile
    {
        /// <summary>
        /// Builds the setting of a new test or project (node, a TestNode): its kind, the node's
        /// ClassName, from the kind's JSON through TestSettingFactory; the kind's parameters take
        /// the values of the project's parameters of the same names; then the node's place, name,
        /// owner and kind. False when the kind is unknown or its JSON does not fit it.
        /// (dataModel, testNode, the selected node, and n are not needed to build it.)
        /// </summary>
        public static bool CreateTestSetting(IServerDataModel dataModel, TestNode testNode, Node node, JToken testJObject, int n,
            ObservableCollection<TestParamItem> paramSource, ref TestSetting setting)
        {
            TestNode test = (TestNode)node;
            ITestExtendable kind = null;
            try
            {
                kind = TestSettingFactory.CreateTestSetting(test.ClassName, testJObject, null);
            }
            catch (Exception ex)
            {
                LogWriter.Instance.WriteToLog(ex);
            }
            if (kind == null)
            {
                return false;
            }

            TrendStatisticTestSetting trend = kind as TrendStatisticTestSetting;
            if (trend != null)
            {
                foreach (TestParamItem param in trend.paramSource)
                {
                    TestParamItem projectParam = paramSource.FirstOrDefault(p => p.ParamName == param.ParamName);
                    if (projectParam != null)
                    {
                        param.ParamValue = projectParam.ParamValue;
                    }
                }
            }

            setting = kind.GetCompleteSetting();
            setting.ID = test.ID;
            setting.Type = test.Type;
            setting.ParentID = test.ParentID;
            setting.ParentType = test.ParentType;
            setting.DisplayName = test.DisplayName;
            setting.Name = test.Name;
            setting.CreateTime = test.CreateTime;
            setting.UpdateTime = test.UpdateTime;
            setting.OwnerID = test.OwnerID;
            setting.TestCategory = test.TestCategory;
            setting.TestRule = test.TestRule;
            setting.ClassName = test.ClassName;
            setting.InnerName = test.InnerName;
            setting.OrderNo = test.OrderNo;
            return true;
        }
    }
}
