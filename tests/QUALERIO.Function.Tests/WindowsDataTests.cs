/*
 * Tests that shredding tasks run through the shared TasksToExecute queue remove only their own
 * files. Each test builds a throwaway home folder, and one test also builds a loop volume. Each
 * test seeds that folder with files, runs tasks through Run, and then checks the XmlReport and
 * what is left on disk. Because the queue is static, Run clears it before every execution.
 */
using System;
using System.IO;
using System.Linq;
using System.Threading;
using FunctionCore;
using QUALERIO.Function.Task;
using QUALERIO.Function.Xml;
using Xunit;

namespace QUALERIO.Function.Tests
{
    public class WindowsDataTests
    {
        private static XmlReport Run(params BaseTask[] tasks)
        {
            // Clearing first keeps tasks queued by an earlier run or test from executing again.
            TasksToExecute.Clear();
            foreach (BaseTask task in tasks)
            {
                // A task that Add rejects fails the test here instead of being silently left out
                // of the run.
                Assert.True(TasksToExecute.Add(task));
            }
            return TasksToExecute.Execute(NativeMethods.ESafeEraseMethode.SingleZeroPass, false, CancellationToken.None);
        }

        [Fact]
        public void RunningOneCategoryShredsExactlyItsFiles()
        {
            // The volume first: its image must not lie in the temporary folder the temp task empties.
            using var volume = new LoopVolume();
            using var home = new TempHome();
            // Check-disk leftovers live at the volume's mount point, so their paths are absolute
            // rather than relative to the home folder.
            string root = volume.MountPoint;
            var categories = new (BaseTask Task, string[] Files)[]
            {
                (DeleteLastOpenedFilesTask.Instance, new[] { ".config/Microsoft/Windows/Recent/plan.docx.lnk", ".config/Microsoft/Windows/Recent/AutomaticDestinations/1b4d.automaticDestinations-ms" }),
                (DeletePicturePreviewCacheTask.Instance, new[] { ".local/share/Microsoft/Windows/Explorer/thumbcache_256.db", ".local/share/Microsoft/Windows/Explorer/iconcache_32.db", ".local/share/IconCache.db" }),
                (DeleteTempWindowsFilesTask.Instance, new[] { "tmp/setup.log", "tmp/unpack/part.cab" }),
                (DeleteAdobeFlashTask.Instance, new[] { ".config/Macromedia/Flash Player/#SharedObjects/XK2J/site.com/a.sol", ".config/Macromedia/Flash Player/macromedia.com/support/flashplayer/sys/#site.com/settings.sol" }),
                (DeleteDumpsTask.Instance, new[] { ".local/share/CrashDumps/app.exe.4711.dmp" }),
                (DeleteFTPAccountsTask.Instance, new[] { ".config/filezilla/sitemanager.xml", ".config/filezilla/recentservers.xml", ".config/WinSCP.ini" }),
                (DeleteCheckDiskFilesTask.Instance, new[] { Path.Combine(root, "FOUND.000", "FILE0000.CHK"), Path.Combine(root, "lost.CHK") })
            };
            // These are lookalikes that must survive every category: a log next to the thumbnail
            // caches, FileZilla's own settings, a four-digit FOUND folder, and a .chk file in a
            // subfolder.
            string[] kept =
            {
                ".local/share/Microsoft/Windows/Explorer/ExplorerStartupLog.etl", ".config/filezilla/filezilla.xml",
                ".config/Macromedia/Flash Player/settings.txt", Path.Combine(root, "notes.txt"),
                Path.Combine(root, "FOUND.1234", "FILE0000.CHK"), Path.Combine(root, "sub", "deep.chk")
            };
            // Each row of files lines up with the same index in categories, and every file holds
            // "trace" so it can be told apart from the kept files.
            var files = categories.Select(c => c.Files.Select(f => home.Write(f, "trace")).ToArray()).ToArray();
            kept = kept.Select(f => home.Write(f, "keep")).ToArray();

            // Categories run one at a time in array order. Earlier rows are already gone, so only
            // later rows plus the kept files are checked for survival.
            for (int i = 0; i < categories.Length; i++)
            {
                XmlReport report = Run(categories[i].Task);

                Assert.Equal(XmlReportStatus.Success, report.Status);
                Assert.All(files[i], f => Assert.False(File.Exists(f), f));
                Assert.All(files.Skip(i + 1).SelectMany(f => f).Concat(kept), f => Assert.True(File.Exists(f), f));
            }
            // Only the contents of Recent are shredded; the folder itself stays.
            Assert.True(Directory.Exists(Path.Combine(home.Root, ".config/Microsoft/Windows/Recent")));
            // The temp task empties tmp completely, including the unpack subfolder.
            Assert.Empty(Directory.EnumerateFileSystemEntries(Path.Combine(home.Root, "tmp")));
            // The FOUND.000 folder is removed along with its chunk file.
            Assert.False(Directory.Exists(Path.Combine(root, "FOUND.000")));
        }

        [Fact]
        public void RecycleBinEntriesAreListedAndShreddedWithTheirInfo()
        {
            using var home = new TempHome();
            string trash = Path.Combine(home.Root, ".local", "share", "Trash");
            string file = home.Write(".local/share/Trash/files/old.txt", "trace");
            home.Write(".local/share/Trash/files/dir/inner.txt", "trace");
            home.Write(".local/share/Trash/info/old.txt.trashinfo", "[Trash Info]");
            home.Write(".local/share/Trash/info/dir.trashinfo", "[Trash Info]");
            string sizes = home.Write(".local/share/Trash/directorysizes", "5 1700000000 dir");

            // Only top-level entries under files are listed, so dir appears once and inner.txt
            // does not. Ordinal sorting puts "dir" before "old.txt".
            Assert.Equal(new[] { Path.Combine(trash, "files", "dir"), file }, ManagedMethods.ListTrashFiles(false).OrderBy(p => p, StringComparer.Ordinal));

            XmlReport report = Run(DeleteRecyclerTask.Instance);

            Assert.Equal(XmlReportStatus.Success, report.Status);
            // Both the entries and their .trashinfo records are shredded, and directorysizes is
            // deleted too.
            Assert.Empty(Directory.EnumerateFileSystemEntries(Path.Combine(trash, "files")));
            Assert.Empty(Directory.EnumerateFileSystemEntries(Path.Combine(trash, "info")));
            Assert.False(File.Exists(sizes));
            Assert.Empty(ManagedMethods.ListTrashFiles(false));
        }

        [Fact]
        public void CategoriesWithNothingToFindRunAndReportNothingDeleted()
        {
            using var home = new TempHome();

            // The home folder is empty, so every child task runs against nothing and must still
            // succeed, producing eight report entries that each have an object count of zero.
            XmlReport report = Run(DeleteWindowsAndAppFilesTask.Instance.ChildTasks.ToArray());

            Assert.Equal(XmlReportStatus.Success, report.Status);
            Assert.Equal(8, report.Tasks.Count);
            Assert.All(report.Tasks, t => Assert.Equal(0, t.ObjectCount));
        }
    }
}
