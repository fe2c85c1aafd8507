namespace MelviRix.Driver
{
    /// <summary>
    /// TM通訊的抽象類別
    /// </summary>
    public abstract class TMComm
    {
        /// <summary>
        /// 取得特定的TM通訊方式連線描述文字
        /// </summary>
        /// <returns>特定通訊方式時的連線描述字元</returns>
        public abstract string MakeConnectionString();
    }
}
