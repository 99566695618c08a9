/*
 * Checks the PNG import path: the file is not taken for DDS, it loads as a 3x2 BGRA image whose
 * colours survive conversion to a bitmap, and its DDS encoding is recognised as DDS. A second test
 * checks that bytes which are not an image throw.
 */
using System;
using System.IO;
using DirectXTexNet;
using Tekken7TextureEditor.DirectX;
using Xunit;

namespace Tekken7TextureEditor.Tests
{
    public class ImportTests
    {
        [Fact]
        public void ImportsAPng()
        {
            var pngPath = Path.GetTempFileName();
            // With blockSize 1 each pixel is its own block, so row 0 runs red, green, blue and row
            // 1 starts with white.
            File.WriteAllBytes(pngPath, Fixtures.Png(3, 2, 1));

            // As MainWindow.ImportTexture does.
            Assert.False(DirectXImage.IsFileDDS(pngPath));
            var image = DirectXImage.GetDirectXImageFromBitmap(File.ReadAllBytes(pngPath));
            Assert.Equal(new[] { 3, 2 }, new[] { image.Width, image.Height });
            Assert.Equal(DXGI_FORMAT.B8G8R8A8_UNORM, image.TexMetadata.Format);
            var bitmap = image.GetBitmap(WICCodecs.BMP);
            Assert.Equal(Fixtures.Colors[2].ToArgb(), bitmap.GetPixel(2, 0).ToArgb());
            Assert.Equal(Fixtures.Colors[3].ToArgb(), bitmap.GetPixel(0, 1).ToArgb());

            var ddsPath = Path.GetTempFileName();
            File.WriteAllBytes(ddsPath, image.GetDDS(DXGI_FORMAT.B8G8R8A8_UNORM, 3, 2));
            Assert.True(DirectXImage.IsFileDDS(ddsPath));
        }

        [Fact]
        public void BytesThatAreNoImageThrow()
        {
            Assert.ThrowsAny<Exception>(() => DirectXImage.GetDirectXImageFromBitmap(new byte[64]));
        }
    }
}
