using System;
using System.Collections.ObjectModel;
using System.IO;
using System.Linq;
using System.Windows.Data;
using FunctionCore;

namespace QUALERIO
{
    /// <summary>
    /// The files and folders chosen on the file page; filled from a worker thread.
    /// </summary>
    public class FilesCollectionViewModel
    {
        private static readonly object SyncLock = new object();

        /// <summary>Creates the empty list.</summary>
        public FilesCollectionViewModel()
        {
            this.Files = new ObservableCollection<FileSystemObjectDataGridViewRow>();
            BindingOperations.EnableCollectionSynchronization(this.Files, SyncLock);
        }

        /// <summary>The chosen files and folders.</summary>
        public ObservableCollection<FileSystemObjectDataGridViewRow> Files { get; }

        /// <summary>Adds the file at <paramref name="path"/>; a missing file is left out.</summary>
        public void AddFileToList(string path)
        {
            var file = new FileInfo(path);
            if (file.Exists)
            {
                this.Add(new FileSystemObjectDataGridViewRow(file.Name, file.DirectoryName, file.Length, XmlFileSystemObjectType.File));
            }
        }

        /// <summary>Adds the folder at <paramref name="path"/> with the size of its content; a missing folder is left out.</summary>
        public void AddFolderToList(string path)
        {
            var folder = new DirectoryInfo(path);
            if (folder.Exists)
            {
                this.Add(new FileSystemObjectDataGridViewRow(folder.Name, folder.Parent?.FullName ?? string.Empty, FunctionCore.Helper.GetDirectorySize(folder.FullName, false), XmlFileSystemObjectType.Directory));
            }
        }

        private void Add(FileSystemObjectDataGridViewRow row)
        {
            lock (SyncLock)
            {
                if (!this.Files.Any(f => string.Equals(f.FullPath, row.FullPath, StringComparison.OrdinalIgnoreCase)))
                {
                    this.Files.Add(row);
                }
            }
        }
    }

    /// <summary>
    /// A row of the file page: a file or folder with its folder and size.
    /// </summary>
    public class FileSystemObjectDataGridViewRow
    {
        /// <summary>Creates the row.</summary>
        public FileSystemObjectDataGridViewRow(string name, string folder, long size, XmlFileSystemObjectType objectType)
        {
            this.FileSystemObjectName = name;
            this.FileSystemObjectPath = folder.TrimEnd(Path.DirectorySeparatorChar);
            this.FileSystemObjectSize = size;
            this.ObjectType = objectType;
        }

        /// <summary>Name of the file or folder.</summary>
        public string FileSystemObjectName { get; }

        /// <summary>The folder it lies in.</summary>
        public string FileSystemObjectPath { get; }

        /// <summary>Size in bytes (of the content for a folder).</summary>
        public long FileSystemObjectSize { get; }

        /// <summary>File or folder.</summary>
        public XmlFileSystemObjectType ObjectType { get; }

        internal string FullPath => Path.Combine(this.FileSystemObjectPath, this.FileSystemObjectName);
    }
}
