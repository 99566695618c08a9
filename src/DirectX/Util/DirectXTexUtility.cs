using System.IO;

namespace Tekken7TextureEditor.DirectX.Util
{
    /// <summary>
    /// Writes DDS headers for raw pixel data, such as a mip stored in a .uasset.
    /// </summary>
    public static class DirectXTexUtility
    {
        public enum DXGIFormat
        {
            UNKNOWN = 0,
            BC1UNORM = 71,
            BC3UNORM = 77,
            BC5UNORM = 83,
            B8G8R8A8UNORM = 87
        }

        public enum DDSFlags
        {
            NONE = 0
        }

        public struct TexMetadata
        {
            public int Width;
            public int Height;
            public int MipLevels;
            public DXGIFormat Format;
            public bool IsCubeMap;
        }

        public struct DDSPixelFormat
        {
            public uint Flags;
            public uint FourCC;
            public uint RGBBitCount;
            public uint RBitMask;
            public uint GBitMask;
            public uint BBitMask;
            public uint ABitMask;
        }

        public struct DDSHeader
        {
            public uint Flags;
            public int Height;
            public int Width;
            public int PitchOrLinearSize;
            public int MipMapCount;
            public DDSPixelFormat PixelFormat;
            public uint Caps;
            public uint Caps2;
        }

        /// <summary>
        /// Follows the header where the format has no FourCC of its own.
        /// </summary>
        public struct DX10Header
        {
            public DXGIFormat Format;
            public uint ResourceDimension;
            public uint MiscFlag;
            public uint ArraySize;
        }

        const uint DDSD_CAPS = 0x1, DDSD_HEIGHT = 0x2, DDSD_WIDTH = 0x4, DDSD_PITCH = 0x8, DDSD_PIXELFORMAT = 0x1000, DDSD_MIPMAPCOUNT = 0x20000, DDSD_LINEARSIZE = 0x80000;
        const uint DDPF_ALPHAPIXELS = 0x1, DDPF_FOURCC = 0x4, DDPF_RGB = 0x40;
        const uint DDSCAPS_COMPLEX = 0x8, DDSCAPS_TEXTURE = 0x1000, DDSCAPS_MIPMAP = 0x400000;
        const uint DDSCAPS2_CUBEMAP_ALLFACES = 0xFE00, RESOURCE_MISC_TEXTURECUBE = 0x4;

        /// <summary>
        /// A texture has at least one level, so 0 levels means 1.
        /// </summary>
        public static TexMetadata GenerateMataData(int width, int height, int mipMapLevels, DXGIFormat format, bool isCubeMap)
        {
            return new TexMetadata
            {
                Width = width,
                Height = height,
                MipLevels = mipMapLevels < 1 ? 1 : mipMapLevels,
                Format = format,
                IsCubeMap = isCubeMap
            };
        }

        public static void GenerateDDSHeader(TexMetadata metadata, DDSFlags flags, out DDSHeader header, out DX10Header dx10Header)
        {
            header = new DDSHeader
            {
                Flags = DDSD_CAPS | DDSD_HEIGHT | DDSD_WIDTH | DDSD_PIXELFORMAT,
                Height = metadata.Height,
                Width = metadata.Width,
                MipMapCount = metadata.MipLevels,
                Caps = DDSCAPS_TEXTURE
            };
            dx10Header = default;

            // Blocks of 4x4 pixels: 8 bytes for BC1, 16 for BC3 and BC5.
            int blocks = ((metadata.Width + 3) / 4) * ((metadata.Height + 3) / 4);
            switch (metadata.Format)
            {
                case DXGIFormat.BC1UNORM:
                    header.PixelFormat = new DDSPixelFormat { Flags = DDPF_FOURCC, FourCC = MakeFourCC("DXT1") };
                    header.PitchOrLinearSize = blocks * 8;
                    break;
                case DXGIFormat.BC3UNORM:
                    header.PixelFormat = new DDSPixelFormat { Flags = DDPF_FOURCC, FourCC = MakeFourCC("DXT5") };
                    header.PitchOrLinearSize = blocks * 16;
                    break;
                case DXGIFormat.BC5UNORM:
                    header.PixelFormat = new DDSPixelFormat { Flags = DDPF_FOURCC, FourCC = MakeFourCC("ATI2") };
                    header.PitchOrLinearSize = blocks * 16;
                    break;
                case DXGIFormat.B8G8R8A8UNORM:
                    header.PixelFormat = new DDSPixelFormat
                    {
                        Flags = DDPF_RGB | DDPF_ALPHAPIXELS,
                        RGBBitCount = 32,
                        RBitMask = 0x00FF0000,
                        GBitMask = 0x0000FF00,
                        BBitMask = 0x000000FF,
                        ABitMask = 0xFF000000
                    };
                    header.PitchOrLinearSize = metadata.Width * 4;
                    break;
                default:
                    header.PixelFormat = new DDSPixelFormat { Flags = DDPF_FOURCC, FourCC = MakeFourCC("DX10") };
                    dx10Header = new DX10Header
                    {
                        Format = metadata.Format,
                        ResourceDimension = 3, // a 2D texture
                        MiscFlag = metadata.IsCubeMap ? RESOURCE_MISC_TEXTURECUBE : 0,
                        ArraySize = 1
                    };
                    break;
            }
            header.Flags |= header.PixelFormat.Flags == DDPF_FOURCC ? DDSD_LINEARSIZE : DDSD_PITCH;

            if (metadata.MipLevels > 1)
            {
                header.Flags |= DDSD_MIPMAPCOUNT;
                header.Caps |= DDSCAPS_COMPLEX | DDSCAPS_MIPMAP;
            }
            if (metadata.IsCubeMap)
            {
                header.Caps |= DDSCAPS_COMPLEX;
                header.Caps2 |= DDSCAPS2_CUBEMAP_ALLFACES;
            }
        }

        /// <summary>
        /// The magic "DDS ", the 124-byte header and, for a DX10 FourCC, the 20-byte extension.
        /// </summary>
        public static byte[] EncodeDDSHeader(DDSHeader header, DX10Header dx10Header)
        {
            var stream = new MemoryStream();
            using (var writer = new BinaryWriter(stream))
            {
                writer.Write(MakeFourCC("DDS "));
                writer.Write(124);
                writer.Write(header.Flags);
                writer.Write(header.Height);
                writer.Write(header.Width);
                writer.Write(header.PitchOrLinearSize);
                writer.Write(0); // depth
                writer.Write(header.MipMapCount);
                writer.Write(new byte[44]); // reserved
                writer.Write(32);
                writer.Write(header.PixelFormat.Flags);
                writer.Write(header.PixelFormat.FourCC);
                writer.Write(header.PixelFormat.RGBBitCount);
                writer.Write(header.PixelFormat.RBitMask);
                writer.Write(header.PixelFormat.GBitMask);
                writer.Write(header.PixelFormat.BBitMask);
                writer.Write(header.PixelFormat.ABitMask);
                writer.Write(header.Caps);
                writer.Write(header.Caps2);
                writer.Write(new byte[12]); // caps3, caps4, reserved
                if (header.PixelFormat.FourCC == MakeFourCC("DX10"))
                {
                    writer.Write((uint)dx10Header.Format);
                    writer.Write(dx10Header.ResourceDimension);
                    writer.Write(dx10Header.MiscFlag);
                    writer.Write(dx10Header.ArraySize);
                    writer.Write(0); // alpha mode
                }
            }
            return stream.ToArray();
        }

        static uint MakeFourCC(string code)
        {
            return (uint)(code[0] | code[1] << 8 | code[2] << 16 | code[3] << 24);
        }
    }
}
