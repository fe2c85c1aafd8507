namespace MelviRix.Data.Core
{
    /// <summary>
    /// A mark set on the recorded data.
    /// </summary>
    public class DataMark
    {
        public long dataNo;
        /// <summary>Bit i set: the mark belongs to display group i.</summary>
        public long groupMask;
        public string comment = "";
    }
}
