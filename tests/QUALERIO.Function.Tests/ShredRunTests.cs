/*
 * Drives the file and folder shredding task end to end through the shared task queue, then checks
 * both the returned report and the disk. Each test fills the singleton DeleteFilesFoldersTask with
 * targets, queues it with TasksToExecute.Add and runs TasksToExecute.Execute with an erase method,
 * an analyse-only flag and a cancellation token. It then clears the targets again, so the
 * singleton starts empty for the next test. Handlers on the static ProgressChanged and
 * QuestionEvent events are removed in finally blocks, because a handler left attached would fire
 * during later tests. TempHome gives each test its own home folder and default settings, and
 * LoopVolume gives a real ext4 image whose raw bytes can be searched for leftover data.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using System.Xml.Linq;
using FunctionCore;
using QUALERIO.Function.Properties;
using QUALERIO.Function.Task;
using QUALERIO.Function.Xml;
using Xunit;

namespace QUALERIO.Function.Tests
{
    public class ShredRunTests
    {
        /// <summary>
        /// Describes the path as it is on disk right now. An existing folder becomes a Directory
        /// entry with size 0. Anything else becomes a File entry sized to the file's length, or 0
        /// when nothing exists at that path.
        /// </summary>
        private static XmlFileSystemObject Target(string path)
        {
            return new XmlFileSystemObject
            {
                ObjectType = Directory.Exists(path) ? XmlFileSystemObjectType.Directory : XmlFileSystemObjectType.File,
                ObjectPath = path,
                Size = File.Exists(path) ? new FileInfo(path).Length : 0
            };
        }

        /// <summary>
        /// Replaces the targets of the shared task with the given paths, queues the task and runs
        /// it. The Assert on Add fails the test if the queue refuses the task. The finally block
        /// clears the targets even when Execute throws, so a failed test leaves no paths for a
        /// later run to shred.
        /// </summary>
        private static XmlReport Run(NativeMethods.ESafeEraseMethode method, bool analyseOnly, params string[] paths)
        {
            DeleteFilesFoldersTask.Instance.UserSelectedFileSystemObjects.Clear();
            foreach (string path in paths)
            {
                DeleteFilesFoldersTask.Instance.UserSelectedFileSystemObjects.Add(Target(path));
            }
            Assert.True(TasksToExecute.Add(DeleteFilesFoldersTask.Instance));
            try
            {
                return TasksToExecute.Execute(method, analyseOnly, CancellationToken.None);
            }
            finally
            {
                DeleteFilesFoldersTask.Instance.UserSelectedFileSystemObjects.Clear();
            }
        }

        [Fact]
        public void ShreddedTreeIsGoneAndItsDataWasOverwritten()
        {
            using var home = new TempHome();
            using var volume = new LoopVolume();
            string tree = Path.Combine(volume.MountPoint, "tree");
            Directory.CreateDirectory(Path.Combine(tree, "sub"));
            // 2000 copies of the 18-character marker make 36,000 bytes, about nine 4096-byte
            // blocks of searchable text. The second file holds 9,000 bytes one folder deeper, so
            // the test also covers sub folders.
            File.WriteAllText(Path.Combine(tree, "a.txt"), string.Concat(Enumerable.Repeat("SECRET-ALPHA-4711 ", 2000)));
            File.WriteAllText(Path.Combine(tree, "sub", "b.txt"), string.Concat(Enumerable.Repeat("SECRET-BRAVO-4712 ", 500)));
            // Flushing before the run puts the markers into the image, so their absence afterwards
            // comes from overwriting and not from data that never reached the image.
            volume.Sync();

            XmlReport report = Run(NativeMethods.ESafeEraseMethode.SingleZeroPass, false, tree);

            Assert.Equal(XmlReportStatus.Success, report.Status);
            Assert.False(Directory.Exists(tree));
            // Only lost+found, which mkfs.ext4 creates, may remain on the volume.
            Assert.Equal(new[] { "lost+found" }, Directory.GetFileSystemEntries(volume.MountPoint).Select(Path.GetFileName));
            // Unmounting before reading makes the file system write out its state, so the bytes
            // reflect the finished run.
            byte[] image = volume.UnmountAndRead();
            Assert.False(LoopVolume.Contains(image, "SECRET-ALPHA-4711"));
            Assert.False(LoopVolume.Contains(image, "SECRET-BRAVO-4712"));
        }

        [Fact]
        public void AnalyseOnlyListsTheFilesAndLeavesThemInPlace()
        {
            using var home = new TempHome();
            string a = home.Write("data/a.txt", "alpha");
            string b = home.Write("data/deep/b.txt", "bravo");

            // Analyse-only with a multi-pass method must write nothing, yet it must list every
            // file below the folder, including the nested one, with the result Found.
            XmlReport report = Run(NativeMethods.ESafeEraseMethode.SevenWipePass, true, Path.Combine(home.Root, "data"));

            Assert.Equal("alpha", File.ReadAllText(a));
            Assert.Equal("bravo", File.ReadAllText(b));
            var listed = report.Tasks.Single().Objects;
            Assert.All(listed, o => Assert.Equal(XmlObjectResult.Found, o.Result));
            // Both sides are sorted because the test does not fix the order in which the folder is
            // walked.
            Assert.Equal(new[] { a, b }.OrderBy(p => p), listed.Select(o => o.Path).OrderBy(p => p));
        }

        [Fact]
        public void StopFinishesTheFileAtWorkLeavesTheRestAndMarksTheTaskCancelled()
        {
            using var home = new TempHome();
            // The first file holds 3 << 20 = 3,145,728 bytes of 'x'. files[1] to files[4] hold
            // "content 2" to "content 5", so each one can be checked for being unchanged.
            var files = Enumerable.Range(1, 5).Select(i => home.Write("f" + i + ".txt", i == 1 ? new string('x', 3 << 20) : "content " + i)).ToArray();
            // Run is not used here because it passes CancellationToken.None, and this test needs
            // its own token.
            DeleteFilesFoldersTask.Instance.UserSelectedFileSystemObjects.Clear();
            foreach (string file in files)
            {
                DeleteFilesFoldersTask.Instance.UserSelectedFileSystemObjects.Add(Target(file));
            }
            TasksToExecute.Add(DeleteFilesFoldersTask.Instance);
            using var stop = new CancellationTokenSource();
            // The first progress event cancels the token. The run is then expected to finish the
            // file it is working on, report it as Erased, and leave every other file untouched and
            // unlisted.
            void OnProgress(object sender, TaskProgressEventArgs e)
            {
                stop.Cancel();
            }
            TasksToExecute.ProgressChanged += OnProgress;
            try
            {
                XmlReport report = TasksToExecute.Execute(NativeMethods.ESafeEraseMethode.SingleRandomPass, false, stop.Token);

                Assert.Equal(XmlReportStatus.Cancelled, report.Status);
                Assert.Equal(XmlReportStatus.Cancelled, report.Tasks.Single().Status);
                Assert.False(File.Exists(files[0]));
                Assert.Equal(new[] { (files[0], XmlObjectResult.Erased) }, report.Tasks.Single().Objects.Select(o => (o.Path, o.Result)));
                for (int i = 1; i < files.Length; i++)
                {
                    Assert.Equal("content " + (i + 1), File.ReadAllText(files[i]));
                }
            }
            finally
            {
                TasksToExecute.ProgressChanged -= OnProgress;
                DeleteFilesFoldersTask.Instance.UserSelectedFileSystemObjects.Clear();
            }
        }

        [Fact]
        public void AnObjectThatCannotBeShreddedFailsAloneAndTheTaskGoesOn()
        {
            using var home = new TempHome();
            string a = home.Write("work/a.txt", "alpha");
            string fifo = Path.Combine(home.Root, "work", "m.fifo");
            // mkfifo places a named pipe between two regular files. Only that entry is expected to
            // be reported Failed with a non-empty message, while a.txt and z.txt are still
            // removed.
            LoopVolume.Run("mkfifo", fifo);
            string z = home.Write("work/z.txt", "zulu");

            XmlReport report = Run(NativeMethods.ESafeEraseMethode.SingleZeroPass, false, Path.Combine(home.Root, "work"));

            Assert.False(File.Exists(a));
            Assert.False(File.Exists(z));
            XmlReportObject failed = report.Tasks.Single().Objects.Single(o => o.Path == fifo);
            Assert.Equal(XmlObjectResult.Failed, failed.Result);
            Assert.NotEmpty(failed.Message);
        }

        [Fact]
        public void ProgressOverAFolderNeverGoesBack()
        {
            using var home = new TempHome();
            foreach (string name in new[] { "a", "b", "c" })
            {
                home.Write("folder/" + name, "data " + name);
            }
            var percents = new List<int>();
            // Each Percent value is recorded. The list must already be in ascending order
            // (repeated values are allowed) and must end at 100.
            void OnProgress(object sender, TaskProgressEventArgs e) => percents.Add(e.Percent);
            TasksToExecute.ProgressChanged += OnProgress;
            try
            {
                Run(NativeMethods.ESafeEraseMethode.SolidMode, false, Path.Combine(home.Root, "folder"));
            }
            finally
            {
                TasksToExecute.ProgressChanged -= OnProgress;
            }

            Assert.Equal(percents.OrderBy(p => p), percents);
            Assert.Equal(100, percents.Last());
        }

        [Fact]
        public void FileInUseIsAskedAboutOrSkippedAsTheLockSettingSays()
        {
            using var home = new TempHome();
            string locked = home.Write("locked.txt", "held open");
            // FileShare.None holds the file open exclusively for the whole test, so the shredder
            // cannot get access to it.
            using var holder = new FileStream(locked, FileMode.Open, FileAccess.ReadWrite, FileShare.None);
            var questions = new List<MessageChannel.QuestionParameter>();
            void OnQuestion(object sender, MessageChannel.QuestionEventArgs e)
            {
                questions.Add(e.QuestionParameters);
                // Each question is answered with its middle button result. Under AlwaysAsk exactly
                // one question must be raised, its text must name the file, and the run must end
                // with Warning.
                MessageChannel.PressedButtonResult = e.QuestionParameters.ButtonMiddleResult;
            }
            MessageChannel.QuestionEvent += OnQuestion;
            try
            {
                Settings.Default.CbLockVolume = "AlwaysAsk";
                XmlReport asked = Run(NativeMethods.ESafeEraseMethode.SingleZeroPass, false, locked);
                Assert.Single(questions);
                Assert.Contains(locked, questions[0].MessageText);
                Assert.Equal(XmlReportStatus.Warning, asked.Status);

                // Under AlwaysIgnore no new question may be raised, so the count stays at one. The
                // file must be reported Skipped and still exist.
                Settings.Default.CbLockVolume = "AlwaysIgnore";
                XmlReport ignored = Run(NativeMethods.ESafeEraseMethode.SingleZeroPass, false, locked);
                Assert.Single(questions);
                Assert.Equal(XmlReportStatus.Warning, ignored.Status);
                Assert.Equal(XmlObjectResult.Skipped, ignored.Tasks.Single().Objects.Single().Result);
                Assert.True(File.Exists(locked));
            }
            finally
            {
                MessageChannel.QuestionEvent -= OnQuestion;
            }
        }

        [Fact]
        public void SavedReportHoldsMethodObjectsAndStatus()
        {
            using var home = new TempHome();
            // Automatic saving writes into ReportsFolder, which TempHome points inside the
            // temporary home. Anonymizing must replace the user name with Strings.AnonymousUser.
            Settings.Default.AutomaticSaveReports = true;
            Settings.Default.AnonymizeReports = true;
            string file = home.Write("report-me.txt", "x");

            XmlReport report = Run(NativeMethods.ESafeEraseMethode.BSIPass, false, file);

            string saved = Path.Combine(Settings.Default.ReportsFolder, report.FileNameOfReport);
            XDocument xml = XDocument.Load(saved);
            // The run uses BSIPass, but the saved name is compared with the name built from the
            // BSI method value, so both must produce the same text.
            Assert.Equal(new Constants.TMethod(NativeMethods.ESafeEraseMethode.BSI).Name, xml.Root.Element("DeleteMethod").Value);
            Assert.Equal("Success", xml.Root.Element("Status").Value);
            Assert.Equal(Strings.AnonymousUser, xml.Root.Element("Username").Value);
            // The single Object element carries the path and its result as attributes.
            XElement entry = xml.Descendants("Object").Single();
            Assert.Equal(file, entry.Attribute("Path").Value);
            Assert.Equal("Erased", entry.Attribute("Result").Value);
        }
    }
}
