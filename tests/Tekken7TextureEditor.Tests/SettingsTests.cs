/*
 * Round-trips settings: saves chosen values, then checks that a saved file exists and that loading
 * returns the same values.
 */
using Xunit;

namespace Tekken7TextureEditor.Tests
{
    public class SettingsTests
    {
        [Fact]
        public void SavedSettingsLoadBack()
        {
            new Settings { EnableFullLogging = true, TextureEditorStyle = 0 }.Save();

            Assert.True(Settings.Exists());
            var settings = Settings.Load();
            Assert.True(settings.EnableFullLogging);
            Assert.Equal(0, settings.TextureEditorStyle);
        }
    }
}
