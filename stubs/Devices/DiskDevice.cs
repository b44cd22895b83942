// Stand-in for raw disks (physical drives opened as devices), which are not rebuilt here: the disk
// image files in the folder named by the setting DiskImagesFolder (or, when it is empty, by the
// environment variable QUALERIO_DISK_IMAGES) are the disks, opened and written like a raw device.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using QUALERIO.Function.Properties;

namespace FunctionCore.Devices
{
    /// <summary>
    /// A disk that the engine can open and write as a whole.
    /// </summary>
    public sealed class DiskDevice
    {
        #region Fields

        private static readonly string[] Extensions = { ".img", ".raw" };
        private static readonly Dictionary<string, int> Numbers = new Dictionary<string, int>(StringComparer.Ordinal);

        #endregion

        #region Properties

        /// <summary>Number of the disk; a disk keeps it while it is attached.</summary>
        public int Number { get; private set; }

        /// <summary>Name of the disk.</summary>
        public string Name { get; private set; }

        /// <summary>Size in bytes.</summary>
        public long Size { get; private set; }

        /// <summary>Device path of the disk.</summary>
        public string Path { get; private set; }

        /// <summary>The folder the disks are read from; empty when none is named.</summary>
        public static string Folder
        {
            get
            {
                string folder = Settings.Default.DiskImagesFolder;
                return string.IsNullOrEmpty(folder) ? Environment.GetEnvironmentVariable("QUALERIO_DISK_IMAGES") ?? string.Empty : folder;
            }
        }

        #endregion

        #region Methods

        /// <summary>
        /// The attached disks in order of their numbers. A disk seen before keeps its number, a new
        /// one takes the lowest free number; <paramref name="renumber"/> numbers all afresh.
        /// </summary>
        public static IList<DiskDevice> List(bool renumber)
        {
            string folder = Folder;
            string[] files = folder.Length != 0 && Directory.Exists(folder)
                ? Directory.GetFiles(folder).Where(f => Extensions.Contains(System.IO.Path.GetExtension(f).ToLowerInvariant())).Select(System.IO.Path.GetFullPath).OrderBy(f => f, StringComparer.Ordinal).ToArray()
                : new string[0];
            lock (Numbers)
            {
                foreach (string gone in Numbers.Keys.Where(k => renumber || !files.Contains(k)).ToList())
                {
                    Numbers.Remove(gone);
                }
                foreach (string file in files.Where(f => !Numbers.ContainsKey(f)))
                {
                    int number = 0;
                    while (Numbers.ContainsValue(number))
                    {
                        number++;
                    }
                    Numbers[file] = number;
                }
                return files.Select(f => new DiskDevice { Number = Numbers[f], Name = System.IO.Path.GetFileNameWithoutExtension(f), Size = new FileInfo(f).Length, Path = f })
                    .OrderBy(d => d.Number).ToList();
            }
        }

        /// <summary>
        /// Opens the disk with that device path for reading and writing; null when it is not an
        /// attached disk.
        /// </summary>
        public static Stream Open(string path)
        {
            DiskDevice disk = List(false).FirstOrDefault(d => string.Equals(d.Path, path, StringComparison.Ordinal));
            return disk == null ? null : new FileStream(disk.Path, FileMode.Open, FileAccess.ReadWrite, FileShare.ReadWrite, 4096, FileOptions.WriteThrough);
        }

        #endregion
    }
}
