using System;

namespace MelviRix.Test.Base
{
    /// <summary>
    /// Run status of a test. The low nibble (MASK_BASEMODE) holds the base mode, the next one
    /// (MASK_STOPMODE) how the run stopped; START_COND_MATCHED lies outside both.
    /// A CANCELED test is one stopped by an error; a paused test is FINISHED with PAUSING set.
    /// Flags, so that combined values travel over WCF.
    /// </summary>
    [Flags]
    public enum TestRunStatus
    {
        Unknown = 0x00,
        CREATED = 0x01,
        RUNNING = 0x02,
        FINISHED = 0x03,
        CANCELED = 0x04,
        MASK_BASEMODE = 0x0F,

        PAUSING = 0x10,
        STOP_COND_MATCHED = 0x20,
        MASK_STOPMODE = 0xF0,

        START_COND_MATCHED = 0x100,
    }

    public static class TestRunnerStatusHelper
    {
        public static bool IsTestCreated(TestRunStatus status)
        {
            return (status & TestRunStatus.MASK_BASEMODE) == TestRunStatus.CREATED;
        }

        public static bool IsTestRunning(TestRunStatus status)
        {
            return (status & TestRunStatus.MASK_BASEMODE) == TestRunStatus.RUNNING;
        }

        public static bool IsTestFinished(TestRunStatus status)
        {
            return (status & TestRunStatus.MASK_BASEMODE) == TestRunStatus.FINISHED;
        }

        public static bool IsTestPausing(TestRunStatus status)
        {
            return (status & TestRunStatus.PAUSING) == TestRunStatus.PAUSING;
        }
    }
}
