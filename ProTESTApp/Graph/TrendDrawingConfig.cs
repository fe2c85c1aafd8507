using System.Drawing;

namespace MelviRix.Graph.Trend
{
    /// <summary>
    /// The colours and font size the trend graphs are drawn with (set by the skin).
    /// </summary>
    public static class TrendDrawingConfig
    {
        public static Color Back { get; set; }
        public static Color Fore { get; set; }
        public static Color Grid { get; set; }
        public static Color Cursor { get; set; }
        public static Color Splitter { get; set; }
        public static Color Scroll { get; set; }
        public static Color mark { get; set; }
        public static int FontSize { get; set; }
    }

    /// <summary>
    /// The font the graphs draw text with (set by the language).
    /// </summary>
    public static class DrawSetting
    {
        public static string fontName;
    }

    /// <summary>
    /// Whether a printed trend cursor shows its details (not in the UL product mode).
    /// </summary>
    public class TrendCursor
    {
        public static bool PrintDetail = true;
    }
}
