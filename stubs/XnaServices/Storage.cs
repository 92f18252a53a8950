// Stand-in for Microsoft.Xna.Framework.Storage: the storage device.
// The one device is a folder under the user's data folder ($XDG_DATA_HOME, else ~/.local/share),
// each container a folder in it named after the container; the files are real files.
using System;
using System.IO;
using Microsoft.Xna.Framework.GamerServices;

namespace Microsoft.Xna.Framework.Storage
{
    public sealed class StorageDevice
    {
        private readonly string _folder;

        private StorageDevice(string folder)
        {
            _folder = folder;
        }

        /// <summary>
        /// This stub completes at once with its one folder device and shows no selector, where XNA
        /// may show the Guide's device selector.
        /// </summary>
        public static IAsyncResult BeginShowSelector(AsyncCallback callback, object state)
        {
            var folder = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData, Environment.SpecialFolderOption.Create), "StorageDevice");
            var result = new GuideAsyncResult(callback, state);
            GamerServicesDispatcher.Complete(result, new StorageDevice(folder));
            return result;
        }

        public static StorageDevice EndShowSelector(IAsyncResult result)
        {
            return (StorageDevice)((GuideAsyncResult)result).Result;
        }

        public IAsyncResult BeginOpenContainer(string displayName, AsyncCallback callback, object state)
        {
            var result = new GuideAsyncResult(callback, state);
            GamerServicesDispatcher.Complete(result, new StorageContainer(Directory.CreateDirectory(Path.Combine(_folder, displayName)).FullName));
            return result;
        }

        public StorageContainer EndOpenContainer(IAsyncResult result)
        {
            return (StorageContainer)((GuideAsyncResult)result).Result;
        }
    }

    public sealed class StorageContainer : IDisposable
    {
        private readonly string _folder;

        internal StorageContainer(string folder)
        {
            _folder = folder;
        }

        public bool FileExists(string file)
        {
            return File.Exists(Path.Combine(_folder, file));
        }

        public void DeleteFile(string file)
        {
            File.Delete(Path.Combine(_folder, file));
        }

        public Stream CreateFile(string file)
        {
            return File.Create(Path.Combine(_folder, file));
        }

        public Stream OpenFile(string file, FileMode fileMode)
        {
            return File.Open(Path.Combine(_folder, file), fileMode);
        }

        /// <summary>
        /// This stub does nothing here, so the container stays usable, whereas XNA closes a
        /// container when it is disposed.
        /// </summary>
        public void Dispose()
        {
        }
    }
}
