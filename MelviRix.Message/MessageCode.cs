/*
 * Declares message severities and the integer codes for information and warning messages. Each
 * code enum holds its own thousands block: MessageCode starts at 1001 and WarningCode at 2001,
 * while the MessageType values are fixed at 0 to 2.
 */
namespace MelviRix.Message
{
    /// <summary>
    /// message type
    /// </summary>
    public enum MessageType : int
    {
        /// <summary>
        /// Information
        /// </summary>
        Information = 0,

        /// <summary>
        /// Warning
        /// </summary>
        Warning = 1,

        /// <summary>
        /// Error
        /// </summary>
        Error = 2
    }

    /// <summary>
    /// message code
    /// </summary>
    public enum MessageCode : int
    {
        
        #region System

        Exit = 1001,

        Logout = 1002,

        StopTest = 1003,

        CancelTest = 1004,

        /// <summary>
        /// From here the values are implicit, running on from 1005 to ChangeAuthOk at 1025, so a
        /// member inserted mid-list renumbers every later one.
        /// </summary>
        ReadyToStopTest,

        TrialVersion,

        ExceedToStopTest,

        GotDeviceInfo,

        LoadData,

        SendSettingOk,

        RecvSettingOk,

        RecvHarmonicData,

        CannotClosePanel,

        LoginToMuch,

        RunTestToMuch,

        CheckToStartTest,

        ExportDBOK,

        ImportDBOK,

        InputLicenseOK,

        PauseTest,

        TrialAuthExpired,

        TrialAuthExist,

        AuthExist,

        ImportAuthOk,

        ChangeAuthOk,

        #endregion
    }

    /// <summary>
    /// warning code
    /// </summary>
    public enum WarningCode : int
    {
        #region Normal

        DeleteDevice = 2001,

        /// <summary>
        /// The implicit values count on from DeleteDevice, running from 2002 to SerialNoNotValid at
        /// 2018.
        /// </summary>
        DeleteBench,

        DeleteFolder,

        DeleteProject,

        DeleteUser,

        DeleteRole,

        DeleteTest,

        ResetUserPwd,

        DeleteCondition,

        BackupImmediately,

        DeleteCalcItem,

        TableDataNotComplete,

        ConfigNotSame,

        NeedToStopTest,

        CannotDealAllData,

        DeleteNode,

        CommErrorToContinue,

        SerialNoNotValid

        #endregion
    }
}
