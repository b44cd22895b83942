/*
 * Tests of DiskEraseTask on disk image files listed by PartitionModel. MarkedImage makes an 8 MiB
 * zero-filled image with a text marker at the start, in the middle and at the end.
 * VolumeTests.WithDiskImages points disk listing at a folder and returns the previous setting,
 * which each test restores in finally. Erase loads the targets into the shared task's selection,
 * queues the task and runs it. The tests then check the image bytes after a full erase, after
 * erasing only the areas around a mounted loop volume, and after a skip or a stop.
 */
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
    public class DiskEraseTests
    {
        /// <summary>
        /// 8 × 1024 × 1024 = 8,388,608 bytes.
        /// </summary>
        private const int ImageSize = 8 * 1024 * 1024;
        /// <summary>
        /// Offsets 0, 3 MiB + 17 = 3,145,745, and 8,388,592, where the 14-byte marker still fits
        /// before the end.
        /// </summary>
        private static readonly long[] MarkerOffsets = { 0, 3 * 1024 * 1024 + 17, ImageSize - 16 };

        private static string MarkedImage(string folder, string name)
        {
            string path = Path.Combine(Directory.CreateDirectory(folder).FullName, name);
            using var image = File.Create(path);
            // SetLength extends the new file, so the bytes around the markers read as zeros.
            image.SetLength(ImageSize);
            foreach (long offset in MarkerOffsets)
            {
                image.Position = offset;
                image.Write(Encoding.ASCII.GetBytes("DISK-MARKER-77"));
            }
            return path;
        }

        private static XmlReport Erase(NativeMethods.ESafeEraseMethode method, CancellationToken token, params XmlFileSystemObject[] targets)
        {
            // The selection belongs to a singleton, so it is cleared before filling and again in
            // finally, whatever the run does.
            DiskEraseTask.Instance.UserSelectedFileSystemObjects.Clear();
            foreach (XmlFileSystemObject target in targets)
            {
                DiskEraseTask.Instance.UserSelectedFileSystemObjects.Add(target);
            }
            TasksToExecute.Add(DiskEraseTask.Instance);
            try
            {
                return TasksToExecute.Execute(method, false, token);
            }
            finally
            {
                DiskEraseTask.Instance.UserSelectedFileSystemObjects.Clear();
            }
        }

        [Fact]
        public void ListedImageDiskIsAllZerosAfterASingleZeroPass()
        {
            using var home = new TempHome();
            string image = MarkedImage(Path.Combine(home.Root, "disks"), "disk.img");
            string saved = VolumeTests.WithDiskImages(Path.Combine(home.Root, "disks"));
            try
            {
                // The image is listed both as a disk and as one volume region that covers it from
                // offset 0 at the full size.
                var listed = PartitionModel.partitionCollection(false, true, false, false).Where(o => o.ObjectPath == image).ToList();
                XmlFileSystemObject disk = listed.Single(o => o.ObjectType == XmlFileSystemObjectType.Disk);
                XmlFileSystemObject region = listed.Single(o => o.ObjectType == XmlFileSystemObjectType.Volume);
                Assert.Equal((disk.DiskId, 0L, (long)ImageSize), (region.DiskId, region.Offset, region.Size));

                XmlReport report = Erase(NativeMethods.ESafeEraseMethode.SingleZeroPass, CancellationToken.None, disk);

                Assert.Equal(XmlReportStatus.Success, report.Status);
                Assert.Equal((XmlObjectResult.Erased, (long)ImageSize), (report.Tasks.Single().Objects.Single().Result, report.Tasks.Single().Objects.Single().Size));
                byte[] bytes = File.ReadAllBytes(image);
                Assert.Equal(ImageSize, bytes.Length);
                // Every byte, including all three markers, has to be zero after a single zero
                // pass.
                Assert.All(bytes, b => Assert.Equal(0, b));
            }
            finally
            {
                VolumeTests.WithDiskImages(saved);
            }
        }

        [Fact]
        public void AreasAroundAMountedVolumeTakeTheLastPassAndTheVolumeStays()
        {
            using var home = new TempHome();
            string folder = Path.Combine(home.Root, "disks");
            string image = MarkedImage(folder, "disk.img");
            string mount = Directory.CreateDirectory(Path.Combine(home.Root, "mnt")).FullName;
            // Loop device over the image from offset 2,097,152 with 4,194,304 bytes, ending at
            // 6,291,456, which leaves 2 MiB before and 2 MiB after it.
            string loop = VolumeTests.Sh("losetup", "--show -f -o 2097152 --sizelimit 4194304 " + image);
            string saved = VolumeTests.WithDiskImages(folder);
            try
            {
                // -E nodiscard stops mkfs.ext4 from discarding the device's blocks.
                VolumeTests.Sh("mkfs.ext4", "-q -F -E nodiscard " + loop);
                VolumeTests.Sh("mount", loop + " " + mount);
                File.WriteAllText(Path.Combine(mount, "inside.txt"), "VOLUME-MARKER-55");
                // Flushes the file system, so the marker text is in the image file before it is
                // read.
                VolumeTests.Sh("sync", "-f " + mount);
                var all = PartitionModel.partitionCollection(false, false, false, false);
                XmlFileSystemObject volume = all.Single(o => o.ObjectType == XmlFileSystemObjectType.Volume && o.ObjectMnemonicName == mount);
                Assert.Equal((2097152L, 4194304L), (volume.Offset, volume.Size));
                XmlFileSystemObject[] areas = all.Where(o => o.ObjectType == XmlFileSystemObjectType.SystemArea && o.DiskId == volume.DiskId).ToArray();
                // The space outside the volume is listed as two SystemArea entries, 0 to 2 MiB and
                // 6 MiB to the end, both named after the mount point.
                Assert.Equal(new[] { (0L, 2097152L, mount), (6291456L, 2097152L, mount) }, areas.Select(a => (a.Offset, a.Size, a.ObjectMnemonicName)));

                XmlReport report = Erase(NativeMethods.ESafeEraseMethode.BSIPass, CancellationToken.None, areas);

                Assert.Equal(XmlReportStatus.Success, report.Status);
                byte[] bytes = File.ReadAllBytes(image);
                // Every byte outside the volume is 0xAA after BSIPass, while the text inside the
                // mounted volume survives.
                Assert.All(bytes.Take(2097152).Concat(bytes.Skip(6291456)), b => Assert.Equal(0xAA, b));
                Assert.True(LoopVolume.Contains(bytes, "VOLUME-MARKER-55"));
            }
            finally
            {
                VolumeTests.WithDiskImages(saved);
                VolumeTests.Sh("umount", mount);
                VolumeTests.Sh("losetup", "-d " + loop);
            }
        }

        [Fact]
        public void OfflineOnlyTargetIsLeftWithItsReasonAndAStopLeavesTheRest()
        {
            using var home = new TempHome();
            string first = MarkedImage(Path.Combine(home.Root, "disks"), "a.img");
            string second = MarkedImage(Path.Combine(home.Root, "disks"), "b.img");
            string saved = VolumeTests.WithDiskImages(Path.Combine(home.Root, "disks"));
            using var stop = new CancellationTokenSource();
            // Cancels at the first progress report, so the second erase is stopped during its run.
            void OnProgress(object sender, TaskProgressEventArgs e) => stop.Cancel();
            try
            {
                var disks = PartitionModel.partitionCollection(false, true, false, false).Where(o => o.ObjectType == XmlFileSystemObjectType.Disk && o.ObjectPath.EndsWith(".img")).ToArray();
                // Marking the first disk as offline-only makes the erase skip it with its reason
                // and a Warning report.
                disks[0].IsOnlyDestructableOffline = true;

                XmlReport report = Erase(NativeMethods.ESafeEraseMethode.SingleZeroPass, CancellationToken.None, disks[0]);

                Assert.Equal(XmlReportStatus.Warning, report.Status);
                XmlReportObject skipped = report.Tasks.Single().Objects.Single();
                Assert.Equal((XmlObjectResult.Skipped, Strings.OfflineEraseRequired), (skipped.Result, skipped.Message));
                // All three markers remain, counted as the number of split pieces minus one.
                Assert.Equal(3, Encoding.ASCII.GetString(File.ReadAllBytes(first)).Split("DISK-MARKER-77").Length - 1);

                TasksToExecute.ProgressChanged += OnProgress;
                report = Erase(NativeMethods.ESafeEraseMethode.SevenWipePass, stop.Token, disks[1]);

                Assert.Equal(XmlReportStatus.Cancelled, report.Status);
                // At least one marker of the second image survives the interrupted seven-pass
                // erase.
                Assert.True(LoopVolume.Contains(File.ReadAllBytes(second), "DISK-MARKER-77"));
            }
            finally
            {
                // ProgressChanged is static, so the handler is removed in finally to keep it from
                // cancelling later runs.
                TasksToExecute.ProgressChanged -= OnProgress;
                VolumeTests.WithDiskImages(saved);
            }
        }
    }
}
