/*
 * Builds the list of disks, volumes and system areas shown for erasing. It starts from the device
 * list, then walks the ready fixed and removable drives. On Linux, each drive's entry in
 * /proc/mounts leads to sysfs, which gives the volume's byte offset and size, its parent disk (or
 * a loop device's backing file), that disk's partition table, and its solid-state, removable and
 * read-only flags. Volumes are matched to disks by device path, and a new disk numbered after the
 * highest existing one is added when none matches. A second pass writes each disk followed by its
 * volumes sorted by offset, then partitions that have no volume, then the gaps between all of
 * them.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using System.Text.RegularExpressions;
using FunctionCore.Devices;
using QUALERIO;

namespace FunctionCore
{
    /// <summary>
    /// Lists the disks of the machine, each followed by its volumes and its system areas.
    /// </summary>
    public static class PartitionModel
    {
        #region Fields

        private const string Block = "/sys/block";
        private const string ClassBlock = "/sys/class/block";
        private const long Sector = 512;

        #endregion

        #region Methods

        /// <summary>
        /// The disks (those of the device list, and one for each volume lying on no disk of it),
        /// each followed by its volumes (the ready fixed and removable drives, linked by
        /// <see cref="XmlFileSystemObject.DiskId"/>; a disk without one gets a volume without drive
        /// root spanning it) and its system areas: partitions without a
        /// volume and, unless <paramref name="hideUnpartitionedAreas"/>, the stretches outside all
        /// partitions. <paramref name="freeSpaceVolumesOnly"/> lists only disks with volumes, and
        /// those without system areas, as free-space wiping needs them. <paramref name="forceReRead"/>
        /// numbers the disks afresh instead of keeping their numbers. <paramref name="hideRemovable"/>
        /// leaves out removable disks.
        /// </summary>
        public static ObservableCollection<XmlFileSystemObject> partitionCollection(bool freeSpaceVolumesOnly, bool hideUnpartitionedAreas, bool forceReRead, bool hideRemovable)
        {
            List<XmlFileSystemObject> disks = DiskDevice.List(forceReRead)
                .Select(d => new XmlFileSystemObject { ObjectType = XmlFileSystemObjectType.Disk, ObjectName = d.Name, ObjectPath = d.Path, Size = d.Size, DiskId = d.Number, DriveNumber = d.Number })
                .ToList();
            // New disks are numbered after the highest listed one: listed numbers 0, 1 and 4 give
            // 5, 6 and so on, and an empty list starts at 0.
            int next = disks.Count == 0 ? 0 : disks.Max(d => d.DiskId) + 1;
            var volumes = new List<XmlFileSystemObject>();
            // Partition spans per disk number as [byte offset, byte size] pairs, taken from the
            // first volume found on that disk.
            var partitions = new Dictionary<int, List<long[]>>();
            // The first writable drive root per disk; it becomes the drive root of that disk's
            // system areas.
            var writableRoots = new Dictionary<int, string>();
            // Block device names already seen, so a device mounted at several points yields only
            // one volume.
            var devices = new HashSet<string>();
            Dictionary<string, string[]> mounts = ReadMounts();
            // The volume whose root equals this, compared without case, is the running system's
            // volume.
            string systemRoot = RuntimeInformation.IsOSPlatform(OSPlatform.Windows) ? Path.GetPathRoot(Environment.SystemDirectory) : "/";
            foreach (DriveInfo drive in DriveInfo.GetDrives())
            {
                // Drive roots already listed are skipped as well as drives of other types.
                if ((drive.DriveType != DriveType.Fixed && drive.DriveType != DriveType.Removable) || volumes.Any(v => v.ObjectMnemonicName == drive.Name))
                {
                    continue;
                }
                var volume = new XmlFileSystemObject { ObjectType = XmlFileSystemObjectType.Volume, ObjectMnemonicName = drive.Name };
                // Reading readiness, label and size can throw for a drive that vanishes or is
                // locked; such a drive is skipped.
                try
                {
                    if (!drive.IsReady)
                    {
                        continue;
                    }
                    // Named as the pages read it: the drive root first, then the label, such as "X:\(Boot)"; a
                    // label equal to the root (as Linux gives the mount point) is no label.
                    volume.ObjectName = drive.Name + (string.IsNullOrEmpty(drive.VolumeLabel) || drive.VolumeLabel == drive.Name ? string.Empty : "(" + drive.VolumeLabel + ")");
                    volume.Size = drive.TotalSize;
                }
                catch (Exception ex) when (ex is IOException || ex is UnauthorizedAccessException)
                {
                    continue;
                }
                bool removable = drive.DriveType == DriveType.Removable;
                bool solid = false;
                bool writable = true;
                // Without sysfs data the drive root is the disk path, so the volume gets a disk of
                // its own named and sized like itself unless a listed disk has that path.
                string diskPath = drive.Name;
                string diskName = volume.ObjectName;
                long diskSize = volume.Size;
                var diskPartitions = new List<long[]>();
                mounts.TryGetValue(drive.Name, out string[] mount);
                // Only mounts of a /dev device lead to sysfs, such as "/dev/sda1" giving "sda1".
                string name = mount != null && mount[0].StartsWith("/dev/", StringComparison.Ordinal) ? Path.GetFileName(mount[0]) : null;
                if (name != null && Directory.Exists(Path.Combine(ClassBlock, name)))
                {
                    if (!devices.Add(name))
                    {
                        continue;
                    }
                    // A partition's whole disk is the /sys/block entry that holds a subdirectory
                    // of its name, such as sda holding sda1; a whole-device mount, or a partition
                    // whose disk is not found, is its own parent.
                    string parent = !File.Exists(Path.Combine(ClassBlock, name, "partition")) ? name
                        : Directory.GetDirectories(Block).Select(Path.GetFileName).FirstOrDefault(d => Directory.Exists(Path.Combine(Block, d, name))) ?? name;
                    // For a loop device this is where its data starts in the backing file;
                    // otherwise SysLong yields 0.
                    long shift = SysLong(Block, parent, "loop", "offset");
                    // Sysfs counts in 512-byte sectors: a partition starting at sector 2048 on a
                    // plain disk gets offset 1048576.
                    volume.Offset = (parent == name ? 0 : SysLong(ClassBlock, name, "start") * Sector) + shift;
                    volume.Size = SysLong(ClassBlock, name, "size") * Sector;
                    string backing = Sys(Block, parent, "loop", "backing_file");
                    // A loop device backed by an existing file makes that file the disk.
                    if (backing != null && File.Exists(backing))
                    {
                        diskPath = backing;
                        diskName = Path.GetFileNameWithoutExtension(backing);
                        diskSize = new FileInfo(backing).Length;
                    }
                    else
                    {
                        diskPath = "/dev/" + parent;
                        diskName = Sys(Block, parent, "device", "model") ?? parent;
                        diskSize = SysLong(Block, parent, "size") * Sector;
                    }
                    // Partitions are the parent's subdirectories that start with its name and have
                    // a start file, each shifted by the loop offset like the volume.
                    diskPartitions.AddRange((Directory.Exists(Path.Combine(Block, parent)) ? Directory.GetDirectories(Path.Combine(Block, parent), parent + "*") : new string[0])
                        .Where(p => File.Exists(Path.Combine(p, "start")))
                        .Select(p => new[] { SysLong(p, "start") * Sector + shift, SysLong(p, "size") * Sector }));
                    solid = Sys(Block, parent, "queue", "rotational") == "0";
                    removable |= Sys(Block, parent, "removable") == "1";
                    // Options are the fourth mount field; an "ro" option keeps this root out of
                    // writableRoots.
                    writable = !mount[3].Split(',').Contains("ro");
                }
                XmlFileSystemObject disk = disks.FirstOrDefault(d => d.ObjectPath == diskPath);
                if (disk == null)
                {
                    disk = new XmlFileSystemObject { ObjectType = XmlFileSystemObjectType.Disk, ObjectName = diskName, ObjectPath = diskPath, Size = diskSize, DiskId = next, DriveNumber = next++ };
                    disks.Add(disk);
                }
                // Later volumes on the same disk keep the first partition list.
                if (!partitions.ContainsKey(disk.DiskId))
                {
                    partitions[disk.DiskId] = diskPartitions;
                }
                if (writable && !writableRoots.ContainsKey(disk.DiskId))
                {
                    writableRoots[disk.DiskId] = drive.Name;
                }
                volume.DiskId = disk.DiskId;
                volume.DriveNumber = disk.DriveNumber;
                volume.ObjectPath = disk.ObjectPath;
                volume.IsSystemDrive = volume.IsOnlyDestructableOffline = string.Equals(drive.Name, systemRoot, StringComparison.OrdinalIgnoreCase);
                // A disk holding the system volume is offline-only as a whole.
                disk.IsOnlyDestructableOffline |= volume.IsSystemDrive;
                // Bus and type are set on the disk only; volumes and areas copy them when listed.
                if (removable)
                {
                    disk.BusType = XmlBusType.USB;
                }
                if (solid)
                {
                    disk.DiskType = XmlDiskType.SolidState;
                    disk.CommentText = Strings.SolidEraseSupported;
                }
                volumes.Add(volume);
            }

            var list = new ObservableCollection<XmlFileSystemObject>();
            foreach (XmlFileSystemObject disk in disks.OrderBy(d => d.DiskId))
            {
                List<XmlFileSystemObject> own = volumes.Where(v => v.DiskId == disk.DiskId).OrderBy(v => v.Offset).ToList();
                // Removable disks are recognised by the USB bus set above.
                if ((freeSpaceVolumesOnly && own.Count == 0) || (hideRemovable && disk.BusType == XmlBusType.USB))
                {
                    continue;
                }
                list.Add(disk);
                if (own.Count == 0)
                {
                    // A disk without a mounted volume is one region, so that it can be chosen like the others.
                    own.Add(new XmlFileSystemObject { ObjectType = XmlFileSystemObjectType.Volume, ObjectName = disk.ObjectName, ObjectPath = disk.ObjectPath, Size = disk.Size, DiskId = disk.DiskId, DriveNumber = disk.DriveNumber });
                }
                foreach (XmlFileSystemObject volume in own)
                {
                    // The placeholder volume takes these too, since it is created after the first
                    // pass.
                    volume.BusType = disk.BusType;
                    volume.DiskType = disk.DiskType;
                    volume.CommentText = disk.CommentText;
                    list.Add(volume);
                }
                if (freeSpaceVolumesOnly)
                {
                    continue;
                }
                writableRoots.TryGetValue(disk.DiskId, out string root);
                // Volumes occupy their spans; the placeholder volume spans the disk from 0, so no
                // gaps remain for it.
                List<long[]> taken = own.Select(v => new[] { v.Offset, v.Size }).ToList();
                partitions.TryGetValue(disk.DiskId, out List<long[]> known);
                // A partition counts as owned by a volume when their start offsets match; its size
                // is not compared.
                foreach (long[] part in (known ?? new List<long[]>()).Where(p => !taken.Any(t => t[0] == p[0])))
                {
                    list.Add(Area(disk, Strings.SystemArea, part[0], part[1], root));
                    taken.Add(part);
                }
                if (hideUnpartitionedAreas)
                {
                    continue;
                }
                long at = 0;
                // A zero-size region at the disk's end closes the walk, so the stretch after the
                // last region is also listed.
                foreach (long[] region in taken.OrderBy(t => t[0]).Concat(new[] { new[] { disk.Size, 0L } }))
                {
                    if (region[0] > at)
                    {
                        list.Add(Area(disk, Strings.UnpartitionedArea, at, region[0] - at, root));
                    }
                    // Max keeps overlapping regions from moving the mark back. For a 1000-byte
                    // disk with [100,200] and [300,400]: a gap at 0 of 100, the mark goes to 300
                    // then 700, and a gap at 700 of 300.
                    at = Math.Max(at, region[0] + region[1]);
                }
            }
            return list;
        }

        /// <summary>
        /// A system area lies on the disk's device path and takes its bus, type, remark and offline
        /// flag; the drive root is empty when the disk has no writable volume.
        /// </summary>
        private static XmlFileSystemObject Area(XmlFileSystemObject disk, string name, long offset, long size, string root)
        {
            return new XmlFileSystemObject
            {
                ObjectType = XmlFileSystemObjectType.SystemArea,
                ObjectName = name,
                ObjectPath = disk.ObjectPath,
                ObjectMnemonicName = root ?? string.Empty,
                DiskId = disk.DiskId,
                DriveNumber = disk.DriveNumber,
                Offset = offset,
                Size = size,
                BusType = disk.BusType,
                DiskType = disk.DiskType,
                CommentText = disk.CommentText,
                IsOnlyDestructableOffline = disk.IsOnlyDestructableOffline
            };
        }

        /// <summary>
        /// The mounted file systems by mount point: device, mount point, type, options.
        /// </summary>
        private static Dictionary<string, string[]> ReadMounts()
        {
            var mounts = new Dictionary<string, string[]>();
            // Without /proc/mounts the dictionary stays empty and every drive keeps its fallbacks.
            if (File.Exists("/proc/mounts"))
            {
                foreach (string line in File.ReadAllLines("/proc/mounts"))
                {
                    // Fields are space-separated with spaces and the like written as three-digit
                    // octal escapes, such as \040 for a space, which are decoded here.
                    string[] fields = line.Split(' ').Select(f => Regex.Replace(f, @"\\([0-7]{3})", m => ((char)Convert.ToInt32(m.Groups[1].Value, 8)).ToString())).ToArray();
                    // Four fields are needed, since the options field is read later; a later line
                    // for the same mount point replaces an earlier one.
                    if (fields.Length > 3)
                    {
                        mounts[fields[1]] = fields;
                    }
                }
            }
            return mounts;
        }

        /// <summary>
        /// Joins the parts into a path and returns the file's trimmed text, or null when the file
        /// is missing or cannot be read.
        /// </summary>
        private static string Sys(params string[] parts)
        {
            try
            {
                string path = Path.Combine(parts);
                return File.Exists(path) ? File.ReadAllText(path).Trim() : null;
            }
            catch (Exception ex) when (ex is IOException || ex is UnauthorizedAccessException)
            {
                return null;
            }
        }

        /// <summary>
        /// A missing, unreadable or non-numeric value counts as 0, so absent sysfs entries give
        /// zero offsets and sizes.
        /// </summary>
        private static long SysLong(params string[] parts)
        {
            return long.TryParse(Sys(parts), out long value) ? value : 0;
        }

        #endregion
    }
}
