using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using System.Security.Cryptography;
using System.Threading;
using FunctionCore;
using QUALERIO.Function.Properties;
using QUALERIO.Function.Xml;

namespace QUALERIO.Function.Task
{
    /// <summary>
    /// Wipes the chosen volumes: their free space, the cluster tips of their files and their freed
    /// file-table records, each as <see cref="Parameter"/> says.
    /// </summary>
    public class FreeSpaceWipingTask : BaseTask
    {
        #region Fields

        private const int BufferSize = 1024 * 1024;
        private const int MinimumWrite = 4096;
        private const long FillerFileSize = 1024L * 1024 * 1024;
        private const long DefaultClusterSize = 4096;
        private const int MaximumRecords = 100000;
        private const int RecordPayload = 512;
        private const int FilesPerFolder = 1000;
        private const string WorkFolderPrefix = ".qualerio-wipe-";

        #endregion

        #region Construction

        private FreeSpaceWipingTask()
            : base(new Guid("5C2E9A41-7B3D-4F0E-A6D2-81E4C3B9F057"), Strings.FreeSpaceWipingTaskName, Strings.FreeSpaceWipingTaskDescription)
        {
        }

        #endregion

        #region Properties

        /// <summary>What a wipe of a volume overwrites.</summary>
        public class FreeSpaceParameter
        {
            /// <summary>The free space is filled with the method's passes.</summary>
            public bool EraseFreeSpace { get; set; }

            /// <summary>The slack after the end of each file up to its cluster boundary is overwritten.</summary>
            public bool EraseClusterTips { get; set; }

            /// <summary>Freed file-table records are overwritten.</summary>
            public bool EraseMFTRecords { get; set; }
        }

        /// <summary>The one instance.</summary>
        public static FreeSpaceWipingTask Instance { get; } = new FreeSpaceWipingTask();

        /// <summary>
        /// What the wipe overwrites, from the settings at start; the free space only for an administrator.
        /// </summary>
        public static FreeSpaceParameter Parameter { get; } = new FreeSpaceParameter
        {
            EraseFreeSpace = Settings.Default.EraseFreeSpace && Helper.UserIsAdministrator,
            EraseClusterTips = Settings.Default.EraseClusterTips,
            EraseMFTRecords = Settings.Default.EraseMFT
        };

        #endregion

        #region Run

        /// <summary>
        /// Wipes each volume (by its drive root) as the parameters say; analysing only, lists each
        /// volume with its free space.
        /// </summary>
        protected internal override void Execute(TaskRun run, IList<XmlFileSystemObject> targets)
        {
            foreach (XmlFileSystemObject target in targets)
            {
                run.Token.ThrowIfCancellationRequested();
                string root = target.ObjectMnemonicName;
                // Only a ready drive: a volume unmounted since it was chosen leaves a plain folder of another volume.
                DriveInfo drive = DriveInfo.GetDrives().FirstOrDefault(d => d.Name == root && d.IsReady);
                if (drive == null)
                {
                    run.Record(root, 0, XmlObjectResult.Skipped, Strings.ObjectNotFound);
                }
                else if (run.AnalyseOnly)
                {
                    run.Record(root, drive.TotalFreeSpace, XmlObjectResult.Found);
                }
                else
                {
                    try
                    {
                        if (Parameter.EraseClusterTips)
                        {
                            WipeClusterTips(run, root);
                        }
                        if (Parameter.EraseFreeSpace)
                        {
                            WipeFreeSpace(run, root, drive.TotalFreeSpace);
                        }
                        if (Parameter.EraseMFTRecords)
                        {
                            WipeFileRecords(run, root);
                        }
                    }
                    catch (OperationCanceledException)
                    {
                        run.Record(root, 0, XmlObjectResult.Failed, Strings.ObjectNotCompleted);
                        throw;
                    }
                    catch (Exception ex) when (ex is IOException || ex is UnauthorizedAccessException)
                    {
                        run.Record(root, 0, XmlObjectResult.Failed, ex.Message);
                    }
                }
                run.TargetDone(root);
            }
        }

        /// <summary>
        /// Fills the free space with every pass of the method, each pass from the start of the
        /// filler, then removes the filler.
        /// </summary>
        private static void WipeFreeSpace(TaskRun run, string root, long free)
        {
            string folder = WorkFolder(root);
            IReadOnlyList<int> passes = Overwriter.Passes(run.Method);
            long filled = 0;
            try
            {
                for (int pass = 0; pass < passes.Count; pass++)
                {
                    int done = pass;
                    filled = Fill(folder, passes[pass], run.Token, written => run.ReportProgress(root, 0.1 + 0.8 * (done + (double)written / Math.Max(free, 1)) / passes.Count));
                }
            }
            finally
            {
                Directory.Delete(folder, true);
            }
            run.Record(root, filled, XmlObjectResult.Erased, Strings.FreeSpaceWiped);
        }

        /// <summary>
        /// Writes one pass into filler files in <paramref name="folder"/> from their start until the
        /// volume takes no more; returns the bytes written.
        /// </summary>
        private static long Fill(string folder, int pattern, CancellationToken token, Action<long> progress)
        {
            var buffer = new byte[BufferSize];
            for (int i = 0; pattern != Overwriter.RandomPass && i < buffer.Length; i++)
            {
                buffer[i] = (byte)pattern;
            }
            long total = 0;
            int chunk = buffer.Length;
            using (var random = RandomNumberGenerator.Create())
            {
                for (int index = 0; ; index++)
                {
                    FileStream stream;
                    try
                    {
                        stream = new FileStream(Path.Combine(folder, index.ToString()), FileMode.OpenOrCreate, FileAccess.Write, FileShare.None, 1);
                    }
                    catch (IOException) when (index > 0)
                    {
                        return total;
                    }
                    using (stream)
                    {
                        try
                        {
                            while (stream.Position < FillerFileSize)
                            {
                                token.ThrowIfCancellationRequested();
                                if (pattern == Overwriter.RandomPass)
                                {
                                    random.GetBytes(buffer);
                                }
                                int count = (int)Math.Min(chunk, FillerFileSize - stream.Position);
                                try
                                {
                                    stream.Write(buffer, 0, count);
                                    total += count;
                                    progress(total);
                                }
                                catch (IOException) when (chunk > MinimumWrite)
                                {
                                    chunk /= 2;
                                }
                            }
                        }
                        catch (IOException)
                        {
                            stream.Flush(true);
                            return total;
                        }
                        stream.Flush(true);
                    }
                }
            }
        }

        /// <summary>
        /// Overwrites the slack after the end of each file up to its cluster boundary, keeping the
        /// file's content, attributes and times. Other volumes mounted below the root are left out.
        /// </summary>
        private static void WipeClusterTips(TaskRun run, string root)
        {
            long cluster = FileSystemField(root, 1, DefaultClusterSize);
            var otherRoots = new HashSet<string>(DriveInfo.GetDrives().Select(d => d.Name.TrimEnd(Path.DirectorySeparatorChar)));
            otherRoots.Remove(root.TrimEnd(Path.DirectorySeparatorChar));
            int files = 0;
            long bytes = 0;
            var folders = new Stack<string>(new[] { root });
            while (folders.Count > 0)
            {
                FileSystemInfo[] entries;
                try
                {
                    entries = new DirectoryInfo(folders.Pop()).GetFileSystemInfos();
                }
                catch (Exception ex) when (ex is IOException || ex is UnauthorizedAccessException)
                {
                    continue;
                }
                foreach (FileSystemInfo entry in entries.Where(e => (e.Attributes & FileAttributes.ReparsePoint) == 0))
                {
                    run.Token.ThrowIfCancellationRequested();
                    if (entry is DirectoryInfo)
                    {
                        if (!otherRoots.Contains(entry.FullName) && !entry.Name.StartsWith(WorkFolderPrefix, StringComparison.Ordinal))
                        {
                            folders.Push(entry.FullName);
                        }
                        continue;
                    }
                    var file = (FileInfo)entry;
                    long tip = (cluster - file.Length % cluster) % cluster;
                    if (file.Length == 0 || tip == 0)
                    {
                        continue;
                    }
                    try
                    {
                        WipeTip(file, tip, run);
                        files++;
                        bytes += tip;
                    }
                    catch (Exception ex) when (ex is IOException || ex is UnauthorizedAccessException)
                    {
                        run.Record(file.FullName, 0, XmlObjectResult.Skipped, ex.Message);
                    }
                    if (files % 100 == 0)
                    {
                        run.ReportProgress(file.FullName, 0);
                    }
                }
            }
            run.Record(root, bytes, XmlObjectResult.Erased, string.Format(Strings.ClusterTipsWiped, files));
        }

        /// <summary>
        /// Writes every pass beyond the end of the file up to its cluster boundary, then cuts the
        /// file back and restores its attributes and times.
        /// </summary>
        private static void WipeTip(FileInfo file, long tip, TaskRun run)
        {
            long length = file.Length;
            DateTime written = file.LastWriteTimeUtc;
            DateTime accessed = file.LastAccessTimeUtc;
            DateTime created = file.CreationTimeUtc;
            FileAttributes attributes = file.Attributes;
            try
            {
                if ((attributes & FileAttributes.ReadOnly) != 0)
                {
                    file.Attributes = attributes & ~FileAttributes.ReadOnly;
                }
                using (var stream = new FileStream(file.FullName, FileMode.Open, FileAccess.Write, FileShare.None, 1))
                {
                    try
                    {
                        Overwriter.Overwrite(stream, length, tip, run.Method, run.Token);
                    }
                    finally
                    {
                        stream.SetLength(length);
                        stream.Flush(true);
                    }
                }
            }
            finally
            {
                file.Attributes = attributes;
                file.LastWriteTimeUtc = written;
                file.LastAccessTimeUtc = accessed;
                if (RuntimeInformation.IsOSPlatform(OSPlatform.Windows))
                {
                    file.CreationTimeUtc = created;
                }
            }
        }

        /// <summary>
        /// Overwrites freed file-table records by creating many small files, as many as the volume
        /// has free records (at most <see cref="MaximumRecords"/>) or takes, and removing them.
        /// </summary>
        private static void WipeFileRecords(TaskRun run, string root)
        {
            long count = Math.Min(MaximumRecords, FileSystemField(root, 6, MaximumRecords));
            string folder = WorkFolder(root);
            var payload = new byte[RecordPayload];
            int made = 0;
            try
            {
                for (; made < count; made++)
                {
                    run.Token.ThrowIfCancellationRequested();
                    try
                    {
                        string sub = Directory.CreateDirectory(Path.Combine(folder, (made / FilesPerFolder).ToString())).FullName;
                        File.WriteAllBytes(Path.Combine(sub, made.ToString()), payload);
                    }
                    catch (IOException)
                    {
                        break;
                    }
                    if (made % FilesPerFolder == 0)
                    {
                        run.ReportProgress(root, 0.9 + 0.1 * made / count);
                    }
                }
            }
            finally
            {
                Directory.Delete(folder, true);
            }
            run.Record(root, 0, XmlObjectResult.Erased, string.Format(Strings.FileRecordsWiped, made));
        }

        /// <summary>
        /// Creates a folder for the wipe's own files on the volume; the tip wipe leaves such folders out.
        /// </summary>
        private static string WorkFolder(string root)
        {
            return Directory.CreateDirectory(Path.Combine(root, WorkFolderPrefix + Guid.NewGuid().ToString("N"))).FullName;
        }

        #endregion

        #region File system facts

        [DllImport("libc", SetLastError = true)]
        private static extern int statvfs(string path, byte[] buffer);

        [DllImport("kernel32", CharSet = CharSet.Unicode, SetLastError = true)]
        private static extern bool GetDiskFreeSpaceW(string root, out uint sectorsPerCluster, out uint bytesPerSector, out uint freeClusters, out uint totalClusters);

        /// <summary>
        /// A field of the volume's file system facts: 1 the cluster size, 6 the free file records;
        /// <paramref name="unknown"/> where the system does not tell.
        /// </summary>
        private static long FileSystemField(string root, int field, long unknown)
        {
            try
            {
                if (RuntimeInformation.IsOSPlatform(OSPlatform.Windows))
                {
                    return field == 1 && GetDiskFreeSpaceW(root, out uint sectors, out uint bytes, out _, out _) ? (long)sectors * bytes : unknown;
                }
                var buffer = new byte[256];
                return IntPtr.Size == 8 && statvfs(root, buffer) == 0 ? BitConverter.ToInt64(buffer, field * 8) : unknown;
            }
            catch (Exception ex) when (ex is DllNotFoundException || ex is EntryPointNotFoundException)
            {
                return unknown;
            }
        }

        #endregion
    }
}
