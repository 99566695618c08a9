/*
 * Builds test inputs: PNG bytes with a known colour pattern, and a minimal texture package saved
 * to a fresh temp folder. WriteUasset writes the header and names, leaves room for the export
 * entry, writes the texture data, then seeks back to fill in counts, offsets and sizes known only
 * afterwards.
 */
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Text;
using UETK7.UnrealEngine;

namespace Tekken7TextureEditor.Tests
{
    static class Fixtures
    {
        public static readonly Color[] Colors = { Color.FromArgb(255, 0, 0), Color.FromArgb(0, 255, 0), Color.FromArgb(0, 0, 255), Color.FromArgb(255, 255, 255) };

        /// <summary>
        /// A PNG whose pixels take the colours in turn, row by row, in blocks of blockSize.
        /// </summary>
        public static byte[] Png(int width, int height, int blockSize)
        {
            using (var bitmap = new Bitmap(width, height))
            using (var stream = new MemoryStream())
            {
                // The colour index is the block row times the blocks per row (width rounded up to
                // whole blocks), plus the block column, modulo four; in a 3x2 image with blockSize
                // 1, pixel (2,0) gets index 2 and (0,1) gets 3.
                for (int y = 0; y < height; y++)
                    for (int x = 0; x < width; x++)
                        bitmap.SetPixel(x, y, Colors[(y / blockSize * ((width + blockSize - 1) / blockSize) + x / blockSize) % Colors.Length]);
                bitmap.Save(stream, ImageFormat.Png);
                return stream.ToArray();
            }
        }

        /// <summary>
        /// A texture package in the layout the editor reads: the summary, the names, one export
        /// and its platform data, each mip half the size of the one before.
        /// </summary>
        public static string WriteUasset(string pixelFormat, int width, int height, byte[][] mips, int legacyFileVersion = -7)
        {
            var stream = new MemoryStream();
            var writer = new BinaryWriter(stream);
            writer.Write(UassetFile.PACKAGE_FILE_TAG);
            writer.Write(legacyFileVersion);
            // Writes the name count (2) and the offset where the names start, which the seek below
            // then matches.
            stream.Position = 0x29;
            writer.Write(2);
            writer.Write(0xBD);
            stream.Position = 0xBD;
            foreach (var name in new[] { pixelFormat, "None" })
            {
                writer.Write(name.Length + 1);
                writer.Write(Encoding.ASCII.GetBytes(name + "\0"));
                writer.Write(0); // hash
            }

            int exportOffset = (int)stream.Position;
            // Leaves 96 bytes for the export entry, which is filled in at the end once its size
            // and data offset are known.
            stream.Position += 96;
            int dataLocation = (int)stream.Position;
            writer.Write(1L); // properties end with "None"
            writer.Write(0); // flags
            writer.Write(0L); // the pixel format's name
            writer.Write(width);
            writer.Write(height);
            writer.Write(1);
            writer.Write(pixelFormat.Length + 1);
            writer.Write(Encoding.ASCII.GetBytes(pixelFormat + "\0"));
            writer.Write(0);
            writer.Write(mips.Length);
            for (int i = 0; i < mips.Length; i++)
            {
                writer.Write(309237645313L);
                writer.Write(mips[i].Length);
                writer.Write(mips[i].Length);
                // Points at the mip bytes, eight bytes on: past this int and the zero after it.
                writer.Write((int)stream.Position + 8);
                writer.Write(0);
                writer.Write(mips[i]);
                // Each level halves, so an 8-wide texture gives widths 8, 4 and 2 for levels 0 to
                // 2.
                writer.Write(width >> i);
                writer.Write(height >> i);
            }
            writer.Write(1L);
            // Taken before the closing tag, so the tag is not counted in the export's size.
            int serialSize = (int)stream.Position - dataLocation;
            writer.Write(UassetFile.PACKAGE_FILE_TAG);

            stream.Position = 0x39;
            writer.Write(1);
            writer.Write(exportOffset);
            stream.Position = 0xA5;
            writer.Write(stream.Length - 4);
            stream.Position = exportOffset + 0x1C;
            writer.Write(serialSize);
            writer.Write(dataLocation);

            // A random folder for each call keeps the fixed file name from colliding between
            // tests.
            var path = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName(), "T_Test_Texture.uasset");
            Directory.CreateDirectory(Path.GetDirectoryName(path));
            File.WriteAllBytes(path, stream.ToArray());
            return path;
        }
    }
}
