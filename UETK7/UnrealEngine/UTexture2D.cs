using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using UETK7.Data;
using UETK7.UnrealEngine.Runtime.Core;

namespace UETK7.UnrealEngine
{
    public struct FTexture2DMipMap
    {
        public int Width;
        public int Height;
        public int UncompressedSize;
        public int TextureUassetOffset;
        public int UnknownValue;
        public byte[] Texture;
    }

    /// <summary>
    /// The texture held by the first export of a package.
    /// </summary>
    public class UTexture2D
    {
        /// <summary>Distances from the pixel format's text back to SizeY and SizeX.</summary>
        public const int UASSET_RELATIVE_PF_HEIGHT = 0xC;
        public const int UASSET_RELATIVE_PF_WIDTH = 0x10;
        /// <summary>Int32 1 and int32 0x48: how every mip starts.</summary>
        public const long MIPMAP_MARKER = 309237645313L;

        public UassetFile UassetFile { get; private set; }
        public int Width { get; private set; }
        public int Height { get; private set; }
        public EPixelFormat PixelFormat { get; private set; }
        public int MipMapCount { get; private set; }
        public List<FTexture2DMipMap> Mipmaps { get; } = new List<FTexture2DMipMap>();

        /// <summary>
        /// Reads the platform data of the first export. Returns null, with the reason logged,
        /// where no texture can be read; it never throws.
        /// </summary>
        public static UTexture2D GetTextureFromUAsset(UassetFile uasset)
        {
            try
            {
                var data = uasset.FileData;
                // The format's name also stands in the names table, before the export's data.
                int exportData = uasset.ExportsTable[0].dataLocation;
                int pfText = data.Locate(Encoding.ASCII.GetBytes("PF_")).FirstOrDefault(p => p >= exportData);
                if (pfText == 0)
                {
                    TKContext.LogError("No pixel format name was found in the texture.");
                    return null;
                }

                // The name's length counts its closing zero.
                int pfLength = BitConverter.ToInt32(data, pfText - 4);
                var texture = new UTexture2D
                {
                    UassetFile = uasset,
                    PixelFormat = (EPixelFormat)Enum.Parse(typeof(EPixelFormat), Encoding.ASCII.GetString(data, pfText, pfLength - 1)),
                    Width = BitConverter.ToInt32(data, pfText - UASSET_RELATIVE_PF_WIDTH),
                    Height = BitConverter.ToInt32(data, pfText - UASSET_RELATIVE_PF_HEIGHT),
                    // The first mip's index comes before the count.
                    MipMapCount = BitConverter.ToInt32(data, pfText + pfLength + 4)
                };

                // The mips follow one another; pixel bytes could hold the marker by chance, so
                // each one is found from the end of the one before.
                int position = pfText + pfLength + 8;
                while (texture.Mipmaps.Count < texture.MipMapCount && BitConverter.ToInt64(data, position) == MIPMAP_MARKER)
                {
                    FTexture2DMipMap mipmap = default;
                    mipmap.UncompressedSize = BitConverter.ToInt32(data, position + 8);
                    mipmap.TextureUassetOffset = BitConverter.ToInt32(data, position + 16);
                    mipmap.UnknownValue = BitConverter.ToInt32(data, position + 20);
                    mipmap.Texture = data.GetBytesFromByteArray(position + 24, mipmap.UncompressedSize);
                    position += 24 + mipmap.UncompressedSize;
                    mipmap.Width = BitConverter.ToInt32(data, position);
                    mipmap.Height = BitConverter.ToInt32(data, position + 4);
                    position += 8;
                    texture.Mipmaps.Add(mipmap);
                }

                if (texture.Mipmaps.Count == 0)
                {
                    TKContext.LogError("The texture holds no mipmap.");
                    return null;
                }
                return texture;
            }
            catch (Exception e)
            {
                TKContext.LogException(e.ToString());
                return null;
            }
        }
    }
}
