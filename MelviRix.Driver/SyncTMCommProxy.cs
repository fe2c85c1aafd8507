namespace MelviRix.Driver
{
    /// <summary>
    /// TM_CTL_GPIB、TM_CTL_ETHER 使用的TMCTL通訊,在本行程內經由TMCTL
    /// </summary>
    public class SyncTMCommProxy : SyncTMComm
    {
    }
}
