using System.Drawing;

namespace UETK7.Style
{
    public class StyleTheme
    {
        public Color MajorColor { get; set; }
        public Color MinorColor { get; set; }
        public Color BackgroundColor { get; set; }
        public Color ForegroundColor { get; set; }
    }

    public static class Styling
    {
        public static System.Windows.Media.Color GetMediaColor(Color color)
        {
            return System.Windows.Media.Color.FromArgb(color.A, color.R, color.G, color.B);
        }
    }
}
