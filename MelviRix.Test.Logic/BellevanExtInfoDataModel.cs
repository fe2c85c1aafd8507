/*
 * Holds three text fields of extra test information: the tester's employee ID, the stop condition
 * and the instrument setup.
 */
namespace MelviRix.Test.Logic
{
    public class BellevanExtInfoDataModel
    {
        public string TesterEmployeeID { get; set; }   //测试人员
        public string StopCond { get; set; }    //停机条件
        public string InstrumentSetup { get; set; }    //装置设定

        public BellevanExtInfoDataModel()
        {
        }
    }
}
