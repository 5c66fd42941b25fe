// Stand-in for the EasyStorage library: SharedSaveDevice is a game component and ISaveDevice over the
// storage device's folder for the title (see Microsoft.Xna.Framework.Storage). PromptForDevice selects
// it at once; there is nothing to cancel or disconnect.
using System;
using System.IO;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Storage;

namespace EasyStorage
{
    public enum SaveDeviceEventResponse { Nothing, Prompt, Force }

    public class SaveDeviceEventArgs : EventArgs
    {
        public SaveDeviceEventResponse Response { get; set; }
    }

    public interface ISaveDevice
    {
        bool Save(string fileName, Action<StreamWriter> saveAction);
        bool Load(string fileName, Action<StreamReader> loadAction);
        bool FileExists(string fileName);
    }

    public class SharedSaveDevice : IGameComponent, IUpdateable, ISaveDevice
    {
        readonly string containerName;
        StorageContainer container;

        public SharedSaveDevice(string containerName)
        {
            this.containerName = containerName;
            Enabled = true;
        }

#pragma warning disable 67
        public event EventHandler<SaveDeviceEventArgs> DeviceSelectorCanceled;
        public event EventHandler<SaveDeviceEventArgs> DeviceDisconnected;
#pragma warning restore 67

        public bool Enabled { get; set; }

        public bool HasValidStorageDevice
        {
            get { return container != null; }
        }

        public void Initialize()
        {
        }

        /// <summary>
        /// Checks nothing; EasyStorage's SaveDevice watches the device here and raises
        /// DeviceDisconnected when it goes away.
        /// </summary>
        public void Update(GameTime gameTime)
        {
        }

        public void PromptForDevice()
        {
            container = new StorageDevice().OpenContainer(containerName);
        }

        public bool FileExists(string fileName)
        {
            return File.Exists(PathOf(fileName));
        }

        // The game's action may close the stream itself.
        public bool Save(string fileName, Action<StreamWriter> saveAction)
        {
            using (FileStream stream = File.Create(PathOf(fileName)))
            {
                StreamWriter writer = new StreamWriter(stream);
                saveAction(writer);
                if (stream.CanWrite)
                    writer.Flush();
            }
            return true;
        }

        public bool Load(string fileName, Action<StreamReader> loadAction)
        {
            using (FileStream stream = File.OpenRead(PathOf(fileName)))
                loadAction(new StreamReader(stream));
            return true;
        }

        string PathOf(string fileName)
        {
            if (container == null)
                throw new InvalidOperationException("No storage device is selected.");
            return Path.Combine(container.Path, fileName);
        }
    }
}
