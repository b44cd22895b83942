using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace FunctionCore
{
    /// <summary>
    /// Kinds of objects the engine lists and erases. One kind known under two names is one value.
    /// </summary>
    public enum XmlFileSystemObjectType
    {
        /// <summary>A whole physical disk.</summary>
        Disk,
        /// <summary>Same as <see cref="Disk"/>.</summary>
        XmlDisk = Disk,
        /// <summary>A volume (partition) with a drive root.</summary>
        Volume,
        /// <summary>Same as <see cref="Volume"/>.</summary>
        XmlPartition = Volume,
        /// <summary>Same as <see cref="Volume"/>.</summary>
        Drive = Volume,
        /// <summary>A region of a disk that belongs to no volume.</summary>
        SystemArea,
        /// <summary>A folder.</summary>
        Directory,
        /// <summary>A single file.</summary>
        File
    }

    /// <summary>
    /// The bus a disk is attached to.
    /// </summary>
    public enum XmlBusType
    {
        /// <summary>A fixed internal disk.</summary>
        Hard,
        /// <summary>A removable disk.</summary>
        USB,
        /// <summary>Same as <see cref="USB"/>.</summary>
        XmlUsb = USB
    }

    /// <summary>
    /// The kind of medium or partition style of a disk.
    /// </summary>
    public enum XmlDiskType
    {
        /// <summary>A rotating disk with a master boot record.</summary>
        XmlMbr,
        /// <summary>A disk with a GUID partition table.</summary>
        XmlGpt,
        /// <summary>A disk without a partition table.</summary>
        XmlRaw,
        /// <summary>A floppy disk.</summary>
        Floppy,
        /// <summary>An optical disc.</summary>
        CD,
        /// <summary>A solid state disk.</summary>
        SolidState
    }

    /// <summary>
    /// A disk, volume, folder or file as the pages show it and the tasks erase it. Two objects are
    /// equal when kind, disk, offset, path and drive root are equal, so a rescan finds the same objects.
    /// </summary>
    public class XmlFileSystemObject : IEquatable<XmlFileSystemObject>
    {
        #region Properties

        /// <summary>Kind of the object.</summary>
        public XmlFileSystemObjectType ObjectType { get; set; }

        /// <summary>Name shown for the object.</summary>
        public string ObjectName { get; set; } = string.Empty;

        /// <summary>Full path of a file or folder, or the device path of a disk.</summary>
        public string ObjectPath { get; set; } = string.Empty;

        /// <summary>Drive root of a volume, such as <c>C:\</c>.</summary>
        public string ObjectMnemonicName { get; set; } = string.Empty;

        /// <summary>Size in bytes.</summary>
        public long Size { get; set; }

        /// <summary>Number of the disk the object lies on.</summary>
        public int DiskId { get; set; }

        /// <summary>Medium or partition style of the disk.</summary>
        public XmlDiskType DiskType { get; set; }

        /// <summary>Bus of the disk.</summary>
        public XmlBusType BusType { get; set; }

        /// <summary>Number of the drive as the system counts it.</summary>
        public int DriveNumber { get; set; }

        /// <summary>Remark shown beside the object, null when there is none.</summary>
        public string CommentText { get; set; }

        /// <summary>True for the volume the running system lives on.</summary>
        public bool IsSystemDrive { get; set; }

        /// <summary>True when the object can only be erased while the system is not running from it.</summary>
        public bool IsOnlyDestructableOffline { get; set; }

        /// <summary>True when the object cannot be chosen.</summary>
        public bool ObjectIsDisabled { get; set; }

        /// <summary>Byte offset of a volume or area on its disk.</summary>
        public long Offset { get; set; }

        #endregion

        #region Factories

        /// <summary>
        /// A file or folder as a target, with its size.
        /// </summary>
        internal static XmlFileSystemObject FromPath(string path)
        {
            bool folder = System.IO.Directory.Exists(path);
            var file = new FileInfo(path);
            return new XmlFileSystemObject
            {
                ObjectType = folder ? XmlFileSystemObjectType.Directory : XmlFileSystemObjectType.File,
                ObjectPath = path,
                ObjectName = Path.GetFileName(path),
                Size = folder ? Helper.GetDirectorySize(path, false) : file.Exists ? file.Length : 0
            };
        }

        /// <summary>
        /// The existing ones of the paths as file or folder targets.
        /// </summary>
        internal static IEnumerable<XmlFileSystemObject> FromExistingPaths(IEnumerable<string> paths)
        {
            return paths.Where(p => p != null && (System.IO.File.Exists(p) || System.IO.Directory.Exists(p))).Select(FromPath).ToList();
        }

        #endregion

        #region Equality

        /// <summary>
        /// Equal when kind, disk, offset, path and drive root agree (paths compared without case).
        /// </summary>
        public bool Equals(XmlFileSystemObject other)
        {
            if (other is null)
            {
                return false;
            }
            return this.ObjectType == other.ObjectType
                && this.DiskId == other.DiskId
                && this.Offset == other.Offset
                && string.Equals(this.ObjectPath, other.ObjectPath, StringComparison.OrdinalIgnoreCase)
                && string.Equals(this.ObjectMnemonicName, other.ObjectMnemonicName, StringComparison.OrdinalIgnoreCase);
        }

        /// <inheritdoc />
        public override bool Equals(object obj)
        {
            return Equals(obj as XmlFileSystemObject);
        }

        /// <inheritdoc />
        public override int GetHashCode()
        {
            unchecked
            {
                int hash = (int)this.ObjectType;
                hash = hash * 31 + this.DiskId;
                hash = hash * 31 + this.Offset.GetHashCode();
                hash = hash * 31 + StringComparer.OrdinalIgnoreCase.GetHashCode(this.ObjectPath ?? string.Empty);
                hash = hash * 31 + StringComparer.OrdinalIgnoreCase.GetHashCode(this.ObjectMnemonicName ?? string.Empty);
                return hash;
            }
        }

        /// <inheritdoc />
        public override string ToString()
        {
            return string.IsNullOrEmpty(this.ObjectPath) ? this.ObjectName : this.ObjectPath;
        }

        #endregion
    }
}
