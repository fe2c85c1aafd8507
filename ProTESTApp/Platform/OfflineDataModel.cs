namespace MelviRix.Platform
{
    /// <summary>
    /// The settings of the client's work on data files without the server.
    /// </summary>
    public class OfflineDataModel
    {
        private static readonly OfflineDataModel dataModel = new OfflineDataModel();

        public static OfflineDataModel DataModel
        {
            get { return dataModel; }
        }

        public string WorkFolder { get; set; }
        public int DataBlockSize { get; set; }
        public bool IsDemoMode { get; set; }
    }
}
