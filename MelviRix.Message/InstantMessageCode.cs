/*
 * Defines the instant message categories and their codes, with each category given its own block
 * of hundreds in InstantMessageCode. The blocks follow the category order: InstantMessageType
 * members are implicitly 0 to 5, and a code divided by 100 gives the matching type, e.g.
 * IMStopTest is 105, and 105 / 100 = 1, which is Test.
 */
namespace MelviRix.Message
{
    public enum InstantMessageType
    {
        System,

        Test,

        Folder,

        Project,

        Bench,

        Device
    }

    public enum InstantMessageCode : int
    {
        #region System
        IMLogin = 1,

        /// <summary>
        /// Members without a value count up from the last explicit one, so IMLogout is 2 and
        /// IMStopAllTest is 7; adding at the end of a region leaves earlier codes unchanged.
        /// </summary>
        IMLogout ,

        IMTrailTimeup,

        IMDiskNotEnough,

        IMStartBackup,

        IMEndBackup,

        IMStopAllTest,

        #endregion


        #region Test

        IMCreateTest = 101,

        IMUpdateTest,

        IMDeleteTest,

        IMStartTest,

        IMStopTest,

        IMCancelTest,

        IMTestAlarmOn,

        IMTestAlarmOff,

        IMAlarmAck,

        IMTempUpMeetCondition,

        IMAutoStop,

        IMDataFileCreated,

        IMDeviceCommError,

        IMDeviceCommRecovery,

        IMTriggerTest,

        IMTestOverTolerance,

        IMPauseTest,

        IMResumeTest,

        #endregion


        #region Folder

        IMCreateFolder = 201,

        IMUpdateFolder,

        IMDeleteFolder,

        #endregion


        #region Project

        IMCreateProject = 301,

        IMUpdateProject,

        IMDeleteProject,

        #endregion


        #region Bench

        IMCreateBench = 401,
      
        IMUpdateBench,

        IMDeleteBench,

        #endregion


        #region Device

        IMCreateDevice = 501,

        IMUpdateDevice,

        IMDeleteDevice

        #endregion
    }
}
