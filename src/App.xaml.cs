using System.Drawing;
using System.Windows;
using UETK7.Style;

namespace Tekken7TextureEditor
{
    public partial class App : Application
    {
        /// <summary>
        /// 0 is the light theme, 1 the dark one.
        /// </summary>
        public static StyleTheme GetStyleThemeFromInteger(int style)
        {
            if (style == 0)
            {
                return new StyleTheme
                {
                    MajorColor = Color.FromArgb(230, 230, 230),
                    MinorColor = Color.FromArgb(40, 40, 40),
                    BackgroundColor = Color.FromArgb(250, 250, 250),
                    ForegroundColor = Color.Black
                };
            }

            return new StyleTheme
            {
                MajorColor = Color.FromArgb(45, 45, 48),
                MinorColor = Color.FromArgb(220, 220, 220),
                BackgroundColor = Color.FromArgb(30, 30, 30),
                ForegroundColor = Color.White
            };
        }
    }
}
