using System.Drawing;
using System.IO;
using System.Linq;
using System.Text;
using DirectXTexNet;
using Tekken7TextureEditor.DirectX.Util;

namespace Tekken7TextureEditor.DirectX
{
    /// <summary>
    /// A texture's first level, as read from a DDS file or a bitmap.
    /// </summary>
    public class DirectXImage
    {
        readonly ScratchImage scratchImage;

        DirectXImage(ScratchImage image)
        {
            scratchImage = image;
            TexMetadata = image.GetMetadata();
        }

        public TexMetadata TexMetadata { get; }
        public int Width => TexMetadata.Width;
        public int Height => TexMetadata.Height;

        public static bool IsFileDDS(string path)
        {
            var magic = new byte[4];
            using (var stream = File.OpenRead(path))
                stream.Read(magic, 0, 4);
            return Encoding.ASCII.GetString(magic) == "DDS ";
        }

        public static DirectXImage GetDirectXImageFromDDS(byte[] dds)
        {
            return new DirectXImage(TexHelper.Instance.LoadFromDDSMemory(dds));
        }

        /// <summary>
        /// A PNG, JPEG or BMP file; anything else throws.
        /// </summary>
        public static DirectXImage GetDirectXImageFromBitmap(byte[] bitmap)
        {
            return new DirectXImage(TexHelper.Instance.LoadFromWICMemory(bitmap));
        }

        /// <summary>
        /// The image decompressed, encoded with the codec and loaded back.
        /// </summary>
        public Bitmap GetBitmap(WICCodecs codec)
        {
            return new Bitmap(scratchImage.Decompress().SaveToWICMemory(codec));
        }

        /// <summary>
        /// The image at width x height in the format, as a DDS file of a 128-byte header and that
        /// one level.
        /// </summary>
        public byte[] GetDDS(DXGI_FORMAT format, int width, int height)
        {
            var image = scratchImage.Decompress();
            if (width != Width || height != Height)
                image = image.Resize(width, height);
            var pixels = image.Compress(format).Pixels;

            var metadata = DirectXTexUtility.GenerateMataData(width, height, 1, (DirectXTexUtility.DXGIFormat)format, false);
            DirectXTexUtility.GenerateDDSHeader(metadata, DirectXTexUtility.DDSFlags.NONE, out var header, out var dx10Header);
            return DirectXTexUtility.EncodeDDSHeader(header, dx10Header).Concat(pixels).ToArray();
        }
    }
}
