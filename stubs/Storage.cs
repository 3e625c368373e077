// Stand-in for XNA 3.1's storage device and its selector in the Guide, which MonoGame does not
// have. The one device is a folder under the user's local application data; it is always
// connected and the selector picks it at once.
using System;
using System.IO;
using Microsoft.Xna.Framework.Storage;

namespace Microsoft.Xna.Framework.GamerServices
{
    public static partial class Guide
    {
        public static IAsyncResult BeginShowStorageDeviceSelector(PlayerIndex player, AsyncCallback callback, object state)
        {
            return new GuideOverlay { IsCompleted = true };
        }

        public static StorageDevice EndShowStorageDeviceSelector(IAsyncResult result)
        {
            return new StorageDevice();
        }
    }
}

namespace Microsoft.Xna.Framework.Storage
{
    public class StorageDevice
    {
        public bool IsConnected => true;

        public StorageContainer OpenContainer(string titleName)
        {
            string path = System.IO.Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "SavedGames", titleName);
            Directory.CreateDirectory(path);
            return new StorageContainer { Path = path };
        }
    }

    public class StorageContainer : IDisposable
    {
        public string Path { get; internal set; }

        public void Dispose()
        {
        }
    }
}
