namespace MelviRix.Data.Core
{
    public static class DataHelper
    {
        /// <summary>Waves (channels) per display group; server and clients use the same number.</summary>
        public static int NUM_WavePerGroup = 100;
    }

    /// <summary>
    /// Wave form of a simulated channel.
    /// </summary>
    public enum WaveType
    {
        Manual,
        Sin,
        Square,
        Slope,
        Triangle,
        Ln
    }

    public class NameValueItem
    {
        public string Name { get; set; }
        public int Value { get; set; }
    }
}
