using System.Text;
using DirectXTexNet;
using Tekken7TextureEditor.DirectX;
using Xunit;

namespace Tekken7TextureEditor.Tests
{
    public class SaveTests
    {
        [Fact]
        public void EncodesALevelAsADdsFile()
        {
            var image = DirectXImage.GetDirectXImageFromBitmap(Fixtures.Png(8, 8, 4));

            // SaveTexture cuts the 128-byte header and stores the rest as the level.
            var dds = image.GetDDS(DXGI_FORMAT.BC1_UNORM, 8, 8);
            Assert.Equal(128 + 32, dds.Length);
            Assert.Equal("DXT1", Encoding.ASCII.GetString(dds, 84, 4));
            var bitmap = DirectXImage.GetDirectXImageFromDDS(dds).GetBitmap(WICCodecs.BMP);
            Assert.Equal(Fixtures.Colors[1].ToArgb(), bitmap.GetPixel(4, 0).ToArgb());
            Assert.Equal(Fixtures.Colors[2].ToArgb(), bitmap.GetPixel(0, 4).ToArgb());

            Assert.Equal(128 + 8, image.GetDDS(DXGI_FORMAT.BC1_UNORM, 4, 4).Length);
        }

        [Fact]
        public void CountsMipLevels()
        {
            Assert.Equal(3, DDSGeneral.EstimateNumMipMaps(16, 8));
            // A width that is no power of two keeps only the first level.
            Assert.True(DDSGeneral.IsPowerOfTwo(8));
            Assert.False(DDSGeneral.IsPowerOfTwo(12));
        }
    }
}
