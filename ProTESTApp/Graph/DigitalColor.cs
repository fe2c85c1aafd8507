using System.Drawing;

namespace MelviRix.Graph.Monitor
{
    /// <summary>
    /// The colours the digital monitor is drawn with (set by the skin).
    /// </summary>
    public static class DigitalColor
    {
        public static Color BoardBack { get; set; }
        public static Color ScrollbarBack { get; set; }
        public static Color ScrollbarFore { get; set; }
        public static Color Back { get; set; }
        public static Color Offset { get; set; }
        public static Color BorderLine { get; set; }
    }
}
