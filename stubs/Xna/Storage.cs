// Stand-in for XNA 3.1's storage device (Microsoft.Xna.Framework.Storage): the Xbox storage device
// is a real folder, SavedGames/<title> under the user's local application data.
using System;
using System.IO;

namespace Microsoft.Xna.Framework.Storage
{
    public class StorageContainer
    {
        internal StorageContainer(string path)
        {
            Path = path;
            Directory.CreateDirectory(path);
        }

        public string Path { get; private set; }
    }

    public class StorageDevice
    {
        public StorageContainer OpenContainer(string titleName)
        {
            string data = Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData, Environment.SpecialFolderOption.Create);
            return new StorageContainer(System.IO.Path.Combine(data, "SavedGames", titleName));
        }
    }
}
