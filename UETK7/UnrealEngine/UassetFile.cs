using System;
using System.Collections.Generic;
using System.IO;

namespace UETK7.UnrealEngine
{
    public enum UE4Version
    {
        Tekken70,
        Tekken71,
        Tekken7
    }

    /// <summary>
    /// An entry of the export table.
    /// </summary>
    public class ExportEntry
    {
        /// <summary>The file position of the export's serial size.</summary>
        public int LengthOffset;
        /// <summary>The file position where the export's data starts.</summary>
        public int dataLocation;
    }

    /// <summary>
    /// A package read whole into memory. A file cut short throws while its summary or export
    /// table is read.
    /// </summary>
    public class UassetFile
    {
        public const uint PACKAGE_FILE_TAG = 0x9E2A83C1;
        const int EXPORT_ENTRY_SIZE = 96;

        public string Filename { get; }
        public byte[] FileData { get; }
        public bool IsValid { get; }
        public UE4Version UE4Version { get; }
        public List<ExportEntry> ExportsTable { get; } = new List<ExportEntry>();

        public UassetFile(string path)
        {
            Filename = Path.GetFileNameWithoutExtension(path);
            FileData = File.ReadAllBytes(path);
            IsValid = BitConverter.ToUInt32(FileData, 0) == PACKAGE_FILE_TAG;
            if (!IsValid)
                return;

            // -7 and lower is the console and PC release, -5 and -6 the FR arcade, -4 to -1 the
            // first arcade release.
            int legacyFileVersion = BitConverter.ToInt32(FileData, 0x04);
            if (legacyFileVersion <= -7)
                UE4Version = UE4Version.Tekken7;
            else if (legacyFileVersion <= -5)
                UE4Version = UE4Version.Tekken71;
            else
                UE4Version = UE4Version.Tekken70;

            int exportCount = BitConverter.ToInt32(FileData, 0x39);
            int exportOffset = BitConverter.ToInt32(FileData, 0x3D);
            for (int i = 0; i < exportCount; i++)
            {
                int entry = exportOffset + i * EXPORT_ENTRY_SIZE;
                ExportsTable.Add(new ExportEntry
                {
                    LengthOffset = entry + 0x1C,
                    dataLocation = BitConverter.ToInt32(FileData, entry + 0x20)
                });
            }
        }
    }
}
