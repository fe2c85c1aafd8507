using System.Collections.Generic;

namespace MelviRix.Test.Logic
{
    public enum ChannelKind
    {
        BenchTerminal,//试验台端子排；
        DeviceChannel,//测量设备通道；
    }
    /// <summary>
    /// Channel selection for a statistic group: group size, measured channel indexes and ambient
    /// channel indexes.
    /// </summary>
    public  struct StatisticChIndex
    {
        public int groupChlNum;
        public int[] chIndexs;
        public int[] ambientChIndexs;
    }
    
    public interface IFormula
    {
        //对结果的描述；例如:1<a<5;a,b,c...are from Setting.ParamList
        string FormulaExpression { get; }
        
         List<double> paramList { get; set; }
        
        //将测量的结果和参数带入中下列公式进行描述检查(Measured Test Value)；
        bool CheckResult(double measuredValue);
        /// <summary>
        /// Lets callers verify paramList has the values the expression needs before checking
        /// results.
        /// </summary>
        bool CheckParamValid();
       IFormula Copy();
    }
    public struct StatisticResult
    {
        public string TestName;
        public StatisticGroup[] statisticGroups;
    }
    public struct StatisticGroup
    {
        public string groupName;
        public int[] ambientTemperChIndexs;
        public StatisticChannel[] statisticChannels;
    }
}
