namespace MelviRix.Data.Engine
{
    /// <summary>
    /// Work run by a periodic executor; count grows by one each call.
    /// </summary>
    public interface IExecutable
    {
        void OnExecute(long count);
    }

    /// <summary>
    /// Kind of a task of the DataEngine.
    /// </summary>
    public enum TaskType
    {
        /// <summary>Reads the channels of a test's setting from its devices at the test's interval.</summary>
        DAQTask
    }
}
