// Stand-in for XNA 3.1's Microsoft.Xna.Framework.Storage (storage devices and containers), which
// MonoGame does not have. A container is a real folder under the user's data folder.
using System;
using System.IO;

namespace Microsoft.Xna.Framework.Storage
{
    /// <summary>
    /// This machine's one storage device: the user's data folder ($XDG_DATA_HOME or its default).
    /// </summary>
    public class StorageDevice
    {
        internal static readonly StorageDevice Local = new StorageDevice();

        public bool IsConnected
        {
            get { return true; }
        }

        /// <summary>
        /// Opens the container of that name, creating its folder if missing.
        /// </summary>
        public StorageContainer OpenContainer(string titleName)
        {
            string root = Environment.GetEnvironmentVariable("XDG_DATA_HOME");
            if (string.IsNullOrEmpty(root))
                root = Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData, Environment.SpecialFolderOption.Create);
            string path = System.IO.Path.Combine(root, titleName);
            Directory.CreateDirectory(path);
            return new StorageContainer(path);
        }
    }

    /// <summary>
    /// An open folder of a storage device.
    /// </summary>
    public class StorageContainer : IDisposable
    {
        readonly string path;
        bool isDisposed;

        internal StorageContainer(string path)
        {
            this.path = path;
        }

        /// <summary>
        /// The folder the game runs from, where its Content folder lies.
        /// </summary>
        public static string TitleLocation
        {
            get { return AppContext.BaseDirectory; }
        }

        public string Path
        {
            get { return path; }
        }

        public bool IsDisposed
        {
            get { return isDisposed; }
        }

        public void Dispose()
        {
            isDisposed = true;
        }
    }
}
