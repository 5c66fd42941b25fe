// Stand-in for XNA 3.1's ContentManager: Load<T>(name) reads RootDirectory/name.* (beside the program;
// '\' and '/' both separate folders), caches it by name, and throws ContentLoadException when there is
// no such file. PNG: size from the header, blank pixels. OBJ: Model. FX: Effect. SPRITEFONT: SpriteFont
// from its Size and Spacing. WAV: SoundEffect or Song, length from the header.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml.Linq;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Media;

namespace Microsoft.Xna.Framework.Content
{
    public class ContentLoadException : Exception
    {
        public ContentLoadException(string message)
            : base(message)
        {
        }
    }

    public class ContentManager
    {
        readonly Dictionary<string, object> loaded = new Dictionary<string, object>();

        public ContentManager(IServiceProvider serviceProvider)
            : this(serviceProvider, "")
        {
        }

        public ContentManager(IServiceProvider serviceProvider, string rootDirectory)
        {
            ServiceProvider = serviceProvider;
            RootDirectory = rootDirectory;
        }

        public IServiceProvider ServiceProvider { get; private set; }
        public string RootDirectory { get; set; }

        public T Load<T>(string assetName)
        {
            // A null assetName fails here with NullReferenceException, whereas XNA's
            // ContentManager throws ArgumentNullException.
            string name = assetName.Replace('\\', '/');
            object asset;
            if (!loaded.TryGetValue(name, out asset))
            {
                asset = Read(typeof(T), name);
                loaded[name] = asset;
            }
            return (T)asset;
        }

        /// <summary>
        /// This only forgets cached assets. XNA's ContentManager.Unload also disposes every loaded
        /// asset that is IDisposable.
        /// </summary>
        public void Unload()
        {
            loaded.Clear();
        }

        object Read(Type type, string name)
        {
            string folder = Path.Combine(AppContext.BaseDirectory, RootDirectory, Path.GetDirectoryName(name));
            string title = Path.GetFileName(name);
            string path = Directory.Exists(folder) ? Directory.GetFiles(folder, title + ".*").FirstOrDefault() : null;
            if (path == null)
                throw new ContentLoadException("Error loading \"" + name + "\". File not found.");

            byte[] bytes = File.ReadAllBytes(path);
            if (type == typeof(Texture2D))
                return new Texture2D(null, BigEndian(bytes, 16), BigEndian(bytes, 20));
            if (type == typeof(TextureCube))
                return new TextureCube(BigEndian(bytes, 16));
            if (type == typeof(Model))
                return Model.FromObj(null, File.ReadAllLines(path));
            if (type == typeof(Effect))
                return Effect.FromSource(null, File.ReadAllText(path));
            if (type == typeof(SpriteFont))
            {
                XElement asset = XDocument.Load(path).Root.Element("Asset");
                return new SpriteFont((float)asset.Element("Size"), (float)asset.Element("Spacing"));
            }
            if (type == typeof(SoundEffect))
                return new SoundEffect(title, WaveLength(bytes));
            if (type == typeof(Song))
                return new Song(title, WaveLength(bytes));
            throw new ContentLoadException("Error loading \"" + name + "\". " + type.Name + " is not a content type.");
        }

        static int BigEndian(byte[] bytes, int offset)
        {
            return bytes[offset] << 24 | bytes[offset + 1] << 16 | bytes[offset + 2] << 8 | bytes[offset + 3];
        }

        // The length of a RIFF/WAVE file: its data chunk's size over the fmt chunk's bytes per second.
        static TimeSpan WaveLength(byte[] bytes)
        {
            int bytesPerSecond = 0, dataSize = 0;
            for (int offset = 12; offset + 8 <= bytes.Length; )
            {
                string chunk = System.Text.Encoding.ASCII.GetString(bytes, offset, 4);
                int size = BitConverter.ToInt32(bytes, offset + 4);
                if (chunk == "fmt ")
                    bytesPerSecond = BitConverter.ToInt32(bytes, offset + 16);
                else if (chunk == "data")
                    dataSize = size;
                offset += 8 + size + (size & 1);
            }
            return TimeSpan.FromSeconds(bytesPerSecond == 0 ? 0 : (double)dataSize / bytesPerSecond);
        }
    }
}
