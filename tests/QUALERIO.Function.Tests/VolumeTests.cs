/*
 * Tests free-space, cluster-tip and record wiping by FreeSpaceWipingTask on loop-mounted ext4
 * images, and the disk and volume listing of PartitionModel. Wipe sets the three erase flags on
 * the shared task parameter, picks the volume whose mnemonic name equals the given mount point,
 * then queues and runs the task with SolidMode. Afterwards it restores the flags and clears the
 * targets. Data is planted either by writing and deleting marker text or by writing straight into
 * the unmounted image, and each result is judged by searching the raw image bytes after
 * unmounting.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading;
using FunctionCore;
using QUALERIO.Function.Task;
using QUALERIO.Function.Xml;
using Xunit;

namespace QUALERIO.Function.Tests
{
    public class VolumeTests
    {
        /// <summary>
        /// Works like LoopVolume.Run, but returns trimmed standard output and fails the test
        /// through Assert instead of throwing.
        /// </summary>
        internal static string Sh(string command, string arguments)
        {
            using var process = Process.Start(new ProcessStartInfo(command, arguments) { RedirectStandardOutput = true, RedirectStandardError = true });
            string output = process.StandardOutput.ReadToEnd();
            string error = process.StandardError.ReadToEnd();
            process.WaitForExit();
            Assert.True(process.ExitCode == 0, command + " " + arguments + ": " + error);
            return output.Trim();
        }

        /// <summary>
        /// Returns the previous value, so passing it back restores the variable, and a null value
        /// removes it.
        /// </summary>
        internal static string WithDiskImages(string folder)
        {
            string saved = Environment.GetEnvironmentVariable("QUALERIO_DISK_IMAGES");
            Environment.SetEnvironmentVariable("QUALERIO_DISK_IMAGES", folder);
            return saved;
        }

        private static XmlReport Wipe(string root, bool freeSpace, bool clusterTips, bool records, Action chosen = null)
        {
            var parameter = FreeSpaceWipingTask.Parameter;
            // The flags are saved as a tuple and written back in finally, because the parameter
            // object is shared with later tests.
            var saved = (parameter.EraseFreeSpace, parameter.EraseClusterTips, parameter.EraseMFTRecords);
            (parameter.EraseFreeSpace, parameter.EraseClusterTips, parameter.EraseMFTRecords) = (freeSpace, clusterTips, records);
            FreeSpaceWipingTask.Instance.UserSelectedFileSystemObjects.Clear();
            // Single fails the test when no listed entry has this mnemonic name, or when more than
            // one does.
            FreeSpaceWipingTask.Instance.UserSelectedFileSystemObjects.Add(PartitionModel.partitionCollection(true, true, false, false).Single(o => o.ObjectMnemonicName == root));
            TasksToExecute.Add(FreeSpaceWipingTask.Instance);
            try
            {
                // chosen runs after the volume has been picked and queued but before Execute, so a
                // test can change the system in between.
                chosen?.Invoke();
                return TasksToExecute.Execute(NativeMethods.ESafeEraseMethode.SolidMode, false, CancellationToken.None);
            }
            finally
            {
                (parameter.EraseFreeSpace, parameter.EraseClusterTips, parameter.EraseMFTRecords) = saved;
                FreeSpaceWipingTask.Instance.UserSelectedFileSystemObjects.Clear();
            }
        }

        [Fact]
        public void WipedFreeSpaceHoldsNoDeletedDataAndIsFreeAgain()
        {
            using var home = new TempHome();
            using var volume = new LoopVolume();
            string gone = Path.Combine(volume.MountPoint, "gone.txt");
            File.WriteAllText(gone, string.Concat(Enumerable.Repeat("DELETED-PLAINLY-0815 ", 3000)));
            volume.Sync();
            File.Delete(gone);
            volume.Sync();
            // This check proves the deleted text is still in the image before the wipe, so its
            // absence afterwards comes from the wipe.
            Assert.True(LoopVolume.Contains(File.ReadAllBytes(volume.Image), "DELETED-PLAINLY-0815"));
            long free = new DriveInfo(volume.MountPoint).TotalFreeSpace;

            XmlReport report = Wipe(volume.MountPoint, true, false, true);

            Assert.Equal(XmlReportStatus.Success, report.Status);
            // The report must hold a free-space entry whose size is more than half of the free
            // space measured before the wipe.
            Assert.Contains(report.Tasks.Single().Objects, o => o.Message == Strings.FreeSpaceWiped && o.Size > free / 2);
            volume.Sync();
            // Free space must return to within 16,384 bytes (four 4096-byte blocks) of its earlier
            // value, and no fill files may be left behind.
            Assert.InRange(new DriveInfo(volume.MountPoint).TotalFreeSpace, free - 16384, free + 16384);
            Assert.Equal(new[] { "lost+found" }, Directory.GetFileSystemEntries(volume.MountPoint).Select(Path.GetFileName));
            Assert.False(LoopVolume.Contains(volume.UnmountAndRead(), "DELETED-PLAINLY-0815"));
        }

        [Fact]
        public void VolumeUnmountedAfterChoosingIsSkippedAndTheFileSystemOfItsFolderIsNotWiped()
        {
            using var home = new TempHome();
            using var outer = new LoopVolume();
            using var inner = new LoopVolume();
            string folder = Directory.CreateDirectory(Path.Combine(outer.MountPoint, "inner")).FullName;
            inner.UnmountAndRead();
            // The inner image is mounted on a folder of the outer volume and is then unmounted by
            // chosen after the task has picked it. The wipe must skip that entry rather than wipe
            // the outer file system that now shows under the folder, so the outer marker survives.
            Sh("mount", "-o loop " + inner.Image + " " + folder);
            string gone = Path.Combine(outer.MountPoint, "gone.txt");
            File.WriteAllText(gone, string.Concat(Enumerable.Repeat("DELETED-PLAINLY-0815 ", 3000)));
            outer.Sync();
            File.Delete(gone);
            outer.Sync();

            XmlReport report = Wipe(folder, true, false, false, () => Sh("umount", folder));

            XmlReportObject skipped = report.Tasks.Single().Objects.Single();
            Assert.Equal((XmlObjectResult.Skipped, folder), (skipped.Result, skipped.Path));
            Assert.True(LoopVolume.Contains(outer.UnmountAndRead(), "DELETED-PLAINLY-0815"));
        }

        [Fact]
        public void ClusterTipIsOverwrittenWhileContentAndTimesStay()
        {
            using var home = new TempHome();
            using var volume = new LoopVolume();
            string kept = Path.Combine(volume.MountPoint, "kept.txt");
            string content = string.Concat(Enumerable.Repeat("KEPT-CONTENT ", 400));
            File.WriteAllText(kept, content);
            var stamp = new DateTime(2011, 3, 4, 5, 6, 7, DateTimeKind.Utc);
            File.SetLastWriteTimeUtc(kept, stamp);
            File.SetLastAccessTimeUtc(kept, stamp);
            volume.UnmountAndRead();
            // debugfs reads the unmounted image. bmap gives the physical block that holds logical
            // block 1 of the file, and the number is on the last line of output.
            long block = long.Parse(Sh("debugfs", "-R \"bmap /kept.txt 1\" " + volume.Image).Split('\n').Last());
            using (var image = new FileStream(volume.Image, FileMode.Open))
            {
                // The content is 13 × 400 = 5,200 bytes, so block 1 holds 5200 % 4096 = 1,104
                // bytes. The marker therefore goes at offset 1,204 in that block, past the end of
                // the file.
                image.Position = block * 4096 + content.Length % 4096 + 100;
                image.Write(Encoding.ASCII.GetBytes("TIP-MARKER-4242"));
            }
            Sh("mount", "-o loop " + volume.Image + " " + volume.MountPoint);
            try
            {
                XmlReport report = Wipe(volume.MountPoint, false, true, false);

                Assert.Equal(XmlReportStatus.Success, report.Status);
                // Exactly one tip must be reported, that of kept.txt, and the file's content and
                // both time stamps must stay unchanged.
                Assert.Equal(string.Format(Strings.ClusterTipsWiped, 1), report.Tasks.Single().Objects.Single().Message);
                Assert.Equal(stamp, File.GetLastWriteTimeUtc(kept));
                Assert.Equal(stamp, File.GetLastAccessTimeUtc(kept));
                Assert.Equal(content, File.ReadAllText(kept));
            }
            finally
            {
                Sh("umount", volume.MountPoint);
            }
            Assert.False(LoopVolume.Contains(File.ReadAllBytes(volume.Image), "TIP-MARKER-4242"));
        }

        [Fact]
        public void ListingGivesTheMountedImageUnderItsDiskAndTheSystemVolumeOfflineOnly()
        {
            using var home = new TempHome();
            using var volume = new LoopVolume();
            // Pointing the variable at the image's folder is expected to make the listing include
            // the image file as a disk.
            string saved = WithDiskImages(Path.GetDirectoryName(volume.Image));
            try
            {
                var all = PartitionModel.partitionCollection(false, false, false, false);
                XmlFileSystemObject disk = all.Single(o => o.ObjectType == XmlFileSystemObjectType.Disk && o.ObjectPath == volume.Image);
                XmlFileSystemObject mounted = all.Single(o => o.ObjectMnemonicName == volume.MountPoint);
                // The mounted image must appear as a Volume on that disk, with the image's full
                // length and offset 0, and the disk must have no SystemArea entry.
                Assert.Equal((XmlFileSystemObjectType.Volume, disk.DiskId, new FileInfo(volume.Image).Length, 0L), (mounted.ObjectType, mounted.DiskId, mounted.Size, mounted.Offset));
                Assert.StartsWith(volume.MountPoint, mounted.ObjectName);
                Assert.DoesNotContain(all, o => o.ObjectType == XmlFileSystemObjectType.SystemArea && o.DiskId == disk.DiskId);
                // The root volume must be marked as the system drive and, together with its disk,
                // as destructible only offline. The image disk and its volume must carry neither
                // flag.
                XmlFileSystemObject system = all.Single(o => o.ObjectType == XmlFileSystemObjectType.Volume && o.ObjectMnemonicName == "/");
                Assert.True(system.IsSystemDrive && system.IsOnlyDestructableOffline && all.Single(o => o.ObjectType == XmlFileSystemObjectType.Disk && o.DiskId == system.DiskId).IsOnlyDestructableOffline);
                Assert.False(mounted.IsSystemDrive || mounted.IsOnlyDestructableOffline || disk.IsOnlyDestructableOffline);
            }
            finally
            {
                WithDiskImages(saved);
            }
        }
    }
}
