namespace MelviRix.Driver
{
    /// <summary>
    /// 通訊模式。TM_CTL_* 的值是交給TMCTL的通訊方式編號(TMCTLProxy定VXI11為8)
    /// </summary>
    public enum CommType
    {
        None = 0,
        RS232 = 1,
        SOCKET = 2,
        TM_CTL_GPIB = 3,
        TM_CTL_RS232 = 4,
        TM_CTL_USB = 5,
        TM_CTL_ETHER = 6,
        TM_CTL_SOCKET = 7,
        TM_CTL_VXI11 = 8,
        TM_CTL_VISAUSB = 9,
    }

    /// <summary>
    /// TM_CTL_RS232 的傳輸速率
    /// </summary>
    public enum TMBaudRate
    {
        Baud_9600,
    }

    /// <summary>
    /// TM_CTL_RS232 的位元格式
    /// </summary>
    public enum TMFormat
    {
        BIT_8None,
    }

    /// <summary>
    /// TM_CTL_RS232 的握手方式
    /// </summary>
    public enum TMHandShake
    {
        None,
    }
}
