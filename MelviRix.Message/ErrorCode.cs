/*
 * Defines the integer error codes in MelviRix.Message, with one member for each failure condition.
 * Apart from None, the values run without gaps from 3001 to 3077 and then from 3100 to 3102. That
 * keeps them clear of the 1000s used by MessageCode and the 2000s used by WarningCode in the same
 * namespace.
 */
namespace MelviRix.Message
{
    public enum ErrorCode : int
    {
        /// <summary>
        /// None is 0, which is also the default value of any enum, so an ErrorCode field that is
        /// never assigned reads as None.
        /// </summary>
        None = 0,    //No Error

        UnknownError = 3001,

        DatabaseError = 3002,

        NotExist = 3003,

        VersionNotMatch = 3004,

        NotPermit = 3005,

        CannotConnectServer = 3006,

        LoginFailed = 3007,

        CommunicationWithServerError = 3008,

        PasswordError = 3009,

        NotEqualWithConfirmPassword = 3010,

        UserNameAlreadyExists = 3011,

        /// <summary>
        /// Has no explicit value, so it takes the previous member plus one, which is 3012; that
        /// fills the gap before RoleNameAlreadyExists = 3013, and moving this member elsewhere
        /// would change its number.
        /// </summary>
        UserIsLogin,

        RoleNameAlreadyExists = 3013,

        UserNumUptoMax = 3014,

        RoleNumUptoMax = 3015,

        SpecifiedDirNotExists = 3016,

        DeviceNameAlreadyExists = 3017,

        CannotGetDeviceInfo = 3018,

        DeviceIsInUse = 3019,

        TestIsRunningInProject = 3020,

        TestIsOpen = 3021,

        TestIsRunning = 3022,

        DeviceUsedBeDeleted = 3023,

        GetDataFileFailed = 3024,

        OpenDataFileFailed = 3025,

        ConvertToCSVFailed = 3026,

        ReportTemplateLoss = 3027,

        CreateReportFailed = 3028,

        BackupIsRunning = 3029,

        ExportCSVFileFailed = 3030,

        ExportBinaryFileFailed = 3031,

        TestCreateInChButOpenInTerminal = 3032,

        TerminalCountToMax = 3033,

        ChannelCountToMax = 3034,

        RunningTestCountToMax = 3035,

        NotAssignedChannelOrTerminal = 3036,

        AdobeStartFailed = 3037,

        GA10Error = 3038,

        DiskSpaceNotEnough = 3039,

        ClientNumUptoMax = 3040,

        CannotConnectDevice = 3041,

        ExecStatisticFailed = 3042,

        CannotSendSetting = 3043,

        CannotRecvSetting = 3044,

        ExportToBmpFailed = 3045,

        DataViewerWindowSizeSmall = 3046,

        DataViewerNotRun = 3047,

        TagNotEnough = 3048,

        DataNotReady = 3049,

        SpecifiedFileNotExists = 3050,

        FailedToLaunch = 3051,

        TrialOverdue = 3052,

        CannotStartRecord = 3053,

        NotAssignedAmbientChannel = 3054,

        BackupDirInvalid = 3055,

        WriteDataFileFailed = 3056,

        NotAssignedChannelOrTerminalInMonitorGroup = 3057,

        ChannelIsUsed = 3058,

        CreateWorkFolderFailed = 3059,

        DeleteNodeFailed= 3060,

        ConnectAlarmLightFailed = 3061,

        CannotDeleteNotEmptyFolder = 3062,

        SampleNoNotValid = 3063,

        TooManyAmbientChannel = 3064,

        TcTypeNotValid = 3065,

        WriteLicenseFailed = 3066,

        LicenseWrong = 3067,

        NoAmbientChannel = 3068,

        TagNameIsEmpty = 3069,

        TagNameIsNotValid = 3070,

        TagNameIsDuplicate = 3071,

        LvrtTestCanNotCancel = 3072,

        RawDataMissed = 3073,

        DeviceCommError = 3074,

        ImportAuthFailed = 3075,

        ChangeAuthFailed = 3076,

        DeviceNotLicensed = 3077,

        /// <summary>
        /// Jumps from 3077 to 3100, so 3078 to 3099 are unused; AlreadyOpen and NotOpen take 3101
        /// and 3102 implicitly, so a member inserted before them shifts their values.
        /// </summary>
        NotLogin = 3100,

        AlreadyOpen,

        NotOpen,
    }
}
