/*
 * Checks how work reaches the queue before a run starts: delete lists read from XML files, command
 * line arguments passed by the file shredder, and the update check against a version manifest.
 * Delete lists are built as strings by DeleteList and FilesTask, written through TempHome and
 * loaded with ActionSerializable.LoadDeleteListFromFile. Loading is expected to queue
 * DeleteFilesFoldersTask, fill its targets, store the method name in
 * Settings.Default.StandardMethod and set ActionSerializable.SaveReport. The task targets and
 * Constants.CommandLineArgs are shared static state, so each test resets them in a finally block.
 */
using System;
using System.IO;
using System.Linq;
using System.Threading;
using FunctionCore;
using QUALERIO.Function.Properties;
using QUALERIO.Function.Task;
using Xunit;

namespace QUALERIO.Function.Tests
{
    public class StartupTests
    {
        /// <summary>
        /// The values are concatenated without escaping, so callers must pass method names and task
        /// XML that already form valid XML.
        /// </summary>
        private static string DeleteList(string method, string tasks, string saveReport = "true")
        {
            return "<DeleteList Method=\"" + method + "\" SaveReport=\"" + saveReport + "\">" + tasks + "</DeleteList>";
        }

        private static string FilesTask(params string[] paths)
        {
            // Each path becomes a File target with Size 5, which matches the five-character
            // contents the tests write. Paths are inserted unescaped.
            return "<Task Name=\"DeleteFilesFoldersTask\">" + string.Concat(paths.Select(p => "<Target ObjectType=\"File\" ObjectPath=\"" + p + "\" Size=\"5\" />")) + "</Task>";
        }

        [Fact]
        public void DeleteListQueuesItsTasksTargetsMethodAndReportFlag()
        {
            using var home = new TempHome();
            string a = home.Write("data/a.txt", "alpha");
            string b = home.Write("data/b.txt", "bravo");
            string list = home.Write("PEDeleteList" + Constants.DeleteListExtention(), DeleteList("BSIPass", FilesTask(a, b)));
            try
            {
                Assert.True(ActionSerializable.LoadDeleteListFromFile(list));

                Assert.Same(DeleteFilesFoldersTask.Instance, TasksToExecute.MarkedForExecution.Single());
                var targets = DeleteFilesFoldersTask.Instance.UserSelectedFileSystemObjects;
                Assert.Equal(new[] { a, b }, targets.Select(t => t.ObjectPath));
                Assert.All(targets, t => Assert.Equal(XmlFileSystemObjectType.File, t.ObjectType));
                // The method is stored as its enum name, so parsing the setting back must give
                // BSIPass.
                Assert.Equal(NativeMethods.ESafeEraseMethode.BSIPass, Enum.Parse<NativeMethods.ESafeEraseMethode>(Settings.Default.StandardMethod));
                Assert.True(ActionSerializable.SaveReport);
            }
            finally
            {
                DeleteFilesFoldersTask.Instance.UserSelectedFileSystemObjects.Clear();
            }
        }

        [Fact]
        public void DeleteListDecidesWhetherItsRunSavesAReport()
        {
            using var home = new TempHome();
            try
            {
                // The same list file is rewritten for each flag, and a.txt is rewritten too
                // because the previous run shredded it. Finding exactly one report after the
                // "true" run also shows that the "false" run saved none.
                foreach (string save in new[] { "false", "true" })
                {
                    string list = home.Write("list.qdl", DeleteList("SingleZeroPass", FilesTask(home.Write("data/a.txt", "alpha")), save));
                    Assert.True(ActionSerializable.LoadDeleteListFromFile(list));
                    // The method is passed directly here; the loop checks only the effect of the
                    // SaveReport flag.
                    TasksToExecute.Execute(NativeMethods.ESafeEraseMethode.SingleZeroPass, false, CancellationToken.None);
                    string reports = Settings.Default.ReportsFolder;
                    Assert.Equal(save == "true" ? 1 : 0, Directory.Exists(reports) ? Directory.GetFiles(reports).Length : 0);
                }
            }
            finally
            {
                DeleteFilesFoldersTask.Instance.UserSelectedFileSystemObjects.Clear();
            }
        }

        [Fact]
        public void DamagedDeleteListQueuesNothing()
        {
            using var home = new TempHome();
            string good = FilesTask(Path.Combine(home.Root, "a.txt"));
            // Each list breaks one thing: an unknown task name, an unknown object type, an unknown
            // method, or truncation. The opening DeleteList tag is 53 characters long, so cutting
            // at 60 ends inside "<Task N". In every case the good task before the fault must not
            // stay queued or leave any targets behind.
            string[] damaged =
            {
                DeleteList("SevenWipePass", good + "<Task Name=\"NoSuchTask\" />"),
                DeleteList("SevenWipePass", good + "<Task Name=\"DeleteFilesFoldersTask\"><Target ObjectType=\"Nonsense\" ObjectPath=\"/x\" /></Task>"),
                DeleteList("NoSuchMethod", good),
                DeleteList("SevenWipePass", good).Substring(0, 60)
            };
            foreach (string content in damaged)
            {
                Assert.False(ActionSerializable.LoadDeleteListFromFile(home.Write("list.qdl", content)));
                Assert.Equal(0, TasksToExecute.Count);
                Assert.Empty(DeleteFilesFoldersTask.Instance.UserSelectedFileSystemObjects);
            }
            // The unknown method name must not end up in StandardMethod.
            Assert.Equal("SevenWipePass", Settings.Default.StandardMethod);
        }

        [Fact]
        public void UpdateCheckTellsUpdateUpgradeBothOrNone()
        {
            using var home = new TempHome();
            Version running = Version.Parse(Constants.AssemblyFileVersion);
            string build = new Version(running.Major, running.Minor, running.Build, running.Revision + 1).ToString();
            string major = new Version(running.Major + 1, 0).ToString();
            Settings.Default.UpdateLocation = Path.Combine(home.Root, "offer", "versions.txt");

            (bool, bool, bool, bool) Check(string manifest)
            {
                // Each check rewrites the manifest at UpdateLocation and returns the call's result
                // along with its three out flags.
                home.Write("offer/versions.txt", manifest);
                bool ok = ManagedMethods.CheckForUpdates(1, true, out bool update, out bool upgrade, out bool both);
                return (ok, update, upgrade, both);
            }

            // A higher revision alone must set update. A higher major alone must set upgrade, with
            // the # line expected to be ignored. Offering both must set only the both flag, and
            // offering the running version must set none.
            Assert.Equal((true, true, false, false), Check(build));
            Assert.Equal((true, false, true, false), Check("# offer\n" + major + "\n"));
            Assert.Equal((true, false, false, true), Check(build + "\n" + major));
            Assert.Equal((true, false, false, false), Check(running.ToString()));
            File.Delete(Settings.Default.UpdateLocation);
            // With the manifest gone, the call itself must return false.
            Assert.False(ManagedMethods.CheckForUpdates(1, true, out _, out _, out _));
        }

        [Fact]
        public void ShredderPathsAndSilentSwitchAreReadAndQueued()
        {
            using var home = new TempHome();
            string file = home.Write("data/a.txt", "alpha");
            string folder = Path.GetDirectoryName(home.Write("data/sub/b.txt", "bravo"));
            try
            {
                // /silent may appear between the paths. The paths keep their order and are typed
                // by what exists on disk: a.txt as File and the sub folder as Directory.
                ProgramInitAndShutdown.ReadArguments(new[] { file, "/silent", folder });

                Assert.True(Constants.CommandLineArgs.StartedFromFileShredder);
                Assert.True(Constants.CommandLineArgs.StartInSilentMode);
                Assert.Same(DeleteFilesFoldersTask.Instance, TasksToExecute.MarkedForExecution.Single());
                var targets = DeleteFilesFoldersTask.Instance.UserSelectedFileSystemObjects;
                Assert.Equal(new[] { (file, XmlFileSystemObjectType.File), (folder, XmlFileSystemObjectType.Directory) }, targets.Select(t => (t.ObjectPath, t.ObjectType)));
            }
            finally
            {
                DeleteFilesFoldersTask.Instance.UserSelectedFileSystemObjects.Clear();
                // A fresh CommandLineArguments clears the shredder and silent flags for later
                // tests.
                Constants.CommandLineArgs = new CommandLineArguments();
            }
        }

        [Fact]
        public void ShredderPathsWithoutSilentStayOnTheTaskForTheFilePage()
        {
            using var home = new TempHome();
            string a = home.Write("data/a.txt", "alpha");
            string c = home.Write("data/c.txt", "charlie");
            try
            {
                ProgramInitAndShutdown.ReadArguments(new[] { a, c });

                // Without /silent the paths are stored as targets but the task is not queued, so
                // the queue count stays at zero.
                Assert.True(Constants.CommandLineArgs.StartedFromFileShredder && TasksToExecute.Count == 0);
                Assert.Equal(new[] { a, c }, DeleteFilesFoldersTask.Instance.UserSelectedFileSystemObjects.Select(t => t.ObjectPath));
            }
            finally
            {
                DeleteFilesFoldersTask.Instance.UserSelectedFileSystemObjects.Clear();
                Constants.CommandLineArgs = new CommandLineArguments();
            }
        }
    }
}
