namespace MelviRix.Test.Base
{
    public static class ChannelLabelMaker
    {
        /// <summary>
        /// Label of a device channel by its 1-based number, e.g. "CH01", as the drivers name them.
        /// </summary>
        public static string MakeDevChannelLabel(uint channelNo)
        {
            return string.Format("CH{0:D2}", channelNo);
        }
    }
}
