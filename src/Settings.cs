using System;
using System.IO;
using System.Xml.Serialization;

namespace Tekken7TextureEditor
{
    /// <summary>
    /// The editor's settings, kept as XML in settings.xml beside the program.
    /// </summary>
    public class Settings
    {
        static readonly string FilePath = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "settings.xml");

        public bool EnableFullLogging { get; set; }
        public int TextureEditorStyle { get; set; }

        public static bool Exists()
        {
            return File.Exists(FilePath);
        }

        public static Settings Load()
        {
            using (var stream = File.OpenRead(FilePath))
                return (Settings)new XmlSerializer(typeof(Settings)).Deserialize(stream);
        }

        public void Save()
        {
            using (var stream = File.Create(FilePath))
                new XmlSerializer(typeof(Settings)).Serialize(stream, this);
        }
    }
}
