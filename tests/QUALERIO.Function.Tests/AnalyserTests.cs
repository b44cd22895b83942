/*
 * Tests of the Analyser, which runs in the background and reports through the static
 * AnalyserFinishedWorking event. Each test builds a temporary home with TempHome, plants traces,
 * runs Analyse and checks the findings, the cached report and the final state. Some tests then
 * queue the found tasks in TasksToExecute and execute them, to confirm that what was reported is
 * what gets erased. Analyser.cachedReport, Analyser._currentAnalyserResult and Settings.Default
 * are static, so the order of calls inside each test matters.
 */
using System;
using System.IO;
using System.Linq;
using System.Threading;
using FunctionCore;
using QUALERIO.Function.Properties;
using QUALERIO.Function.Task;
using QUALERIO.Function.Xml;
using Xunit;

namespace QUALERIO.Function.Tests
{
    public class AnalyserTests
    {
        /// <summary>
        /// DoNotVerify returns the path without checking that the folder exists, so it resolves
        /// inside a fresh temporary home before anything is written there.
        /// </summary>
        private static string Local => Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData, Environment.SpecialFolderOption.DoNotVerify);

        /// <summary>
        /// Makes one analysis blocking for the caller: it starts the run, optionally cancels it at
        /// once, and waits up to 60 seconds for the finished event, failing the test on timeout.
        /// The result reaches the caller through the handler closure, which also sets the wait
        /// handle.
        /// </summary>
        private static Analyser.AnalyserResult Analyse(bool browsers, bool windows, bool cancelAtOnce = false, bool freeSpace = false)
        {
            using var finished = new ManualResetEventSlim();
            Analyser.AnalyserResult result = null;
            void OnFinished(object sender, Analyser.AnalyserFinishedEventArgs e)
            {
                result = e.Result;
                finished.Set();
            }
            // Subscribed before StartAnalysis, so a run that finishes quickly cannot raise the
            // event before a handler is attached.
            Analyser.AnalyserFinishedWorking += OnFinished;
            try
            {
                // SaveReportFolder is left empty, yet the first test finds the saved report under
                // Settings.Default.ReportsFolder.
                Analyser.StartAnalysis(new Analyser.AnalyserParameter { AnalyseForUndeletedInternetFiles = browsers, AnalyseForUndeletedWindowsAndAppFiles = windows, AnalyseSettingForUnsafeDeletedFiles = freeSpace, SaveReportFolder = string.Empty });
                if (cancelAtOnce)
                {
                    // Called right after the start, so the cancel arrives while the analysis is
                    // still working.
                    Analyser.CancelAnalyzeProcess();
                }
                Assert.True(finished.Wait(TimeSpan.FromSeconds(60)));
                return result;
            }
            finally
            {
                // Detached in finally, so a timeout or failed assertion does not leave a handler
                // on the static event to fire during later tests.
                Analyser.AnalyserFinishedWorking -= OnFinished;
            }
        }

        [Fact]
        public void FoundTracesAreReportedAndCleanedWhenQueued()
        {
            using var home = new TempHome();
            // The Assert.StartsWith below confirms that this home-relative path lands inside
            // Local.
            string cookies = home.Write(".local/share/Google/Chrome/User Data/Default/Cookies", "chocolate chip");
            home.Write(".local/share/Google/Chrome/User Data/Last Version", "120.0.1.2");
            // Two temp files of 5 and 7 bytes, one of them in a subfolder, give the expected temp
            // finding of 2 objects and 5 + 7 = 12 bytes.
            string temp1 = Path.Combine(Path.GetTempPath(), "a.tmp");
            string temp2 = Path.Combine(Path.GetTempPath(), "dir", "b.tmp");
            Directory.CreateDirectory(Path.GetDirectoryName(temp2));
            File.WriteAllText(temp1, "12345");
            File.WriteAllText(temp2, "1234567");
            Assert.StartsWith(Local, cookies);
            // Browser child tasks exist only after DetectBrowsers, so it has to run before either
            // analysis.
            DeleteInternetFilesTask.Instance.DetectBrowsers();

            // With browsers switched off, no finding may come from a child of
            // DeleteInternetFilesTask, even though a cookie file exists.
            Analyser.AnalyserResult windowsOnly = Analyse(false, true);
            Assert.DoesNotContain(windowsOnly.Findings, f => f.Task.Parent == DeleteInternetFilesTask.Instance);

            Analyser.AnalyserResult result = Analyse(true, true);

            Assert.Equal(OperationState.Finished, result.State);
            var cookieFinding = Assert.Single(result.Findings, f => f.Task.Parent == DeleteInternetFilesTask.Instance);
            Assert.Equal(new Guid("3FA42A6B-496E-41c9-ABF4-BA5CDCCF5093"), cookieFinding.Task.Id);
            // One cookie object of 14 bytes, the ASCII length of the text "chocolate chip" (9 + 1
            // + 4).
            Assert.Equal((1, 14L), (cookieFinding.ObjectCount, cookieFinding.Size));
            var tempFinding = Assert.Single(result.Findings, f => f.Task == DeleteTempWindowsFilesTask.Instance);
            Assert.Equal((2, 12L), (tempFinding.ObjectCount, tempFinding.Size));
            // The finished run saves its report under ReportsFolder, and cachedReport holds one
            // task for each of the two findings.
            Assert.True(File.Exists(Path.Combine(Settings.Default.ReportsFolder, Analyser.cachedReport.FileNameOfReport)));
            Assert.Equal(2, Analyser.cachedReport.Tasks.Count);

            foreach (var finding in result.Findings)
            {
                TasksToExecute.Add(finding.Task);
            }
            // Executing every queued finding has to delete the cookie file and leave the temp
            // folder empty, including the subfolder dir.
            TasksToExecute.Execute(NativeMethods.ESafeEraseMethode.SingleZeroPass, false, CancellationToken.None);
            Assert.False(File.Exists(cookies));
            Assert.Empty(Directory.GetFileSystemEntries(Path.GetTempPath()));
        }

        [Fact]
        public void SharedBrowserDatabaseIsFoundOnlyWhileItHoldsRowsOfTheCategory()
        {
            using var home = new TempHome();
            string roaming = Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData, Environment.SpecialFolderOption.DoNotVerify);
            string places = Path.Combine(roaming, "Mozilla/Firefox/Profiles/x1.default/places.sqlite");
            // Firefox places.sqlite gets one place with an origin, a visit and a root bookmark.
            // Chrome History gets one download row, and the Edge History file written next is
            // plain text, not SQLite.
            BrowserDataTests.Sql(places, BrowserDataTests.PlacesTables + @"CREATE TABLE moz_origins (id INTEGER PRIMARY KEY, host TEXT);
                INSERT INTO moz_places VALUES (1, 'a.example', 1);
                INSERT INTO moz_origins VALUES (1, 'a.example');
                INSERT INTO moz_historyvisits (place_id, visit_type) VALUES (1, 1);
                INSERT INTO moz_bookmarks VALUES (1, 2, NULL, 0, '', 'root________');");
            string history = Path.Combine(Local, "Google/Chrome/User Data/Default/History");
            BrowserDataTests.Sql(history, BrowserDataTests.ChromiumDownloadTables + @"INSERT INTO downloads VALUES (1, '/home/u/setup.exe', 'https://dl.example/a');");
            home.Write(".local/share/Microsoft/Edge/User Data/Default/History", "not a database");
            DeleteInternetFilesTask.Instance.DetectBrowsers();
            string firefoxHistory = "5114AE58-3E65-45c5-BE99-41CB93D631F8", chromeHistory = "AF431905-235A-4337-9175-ED96F73A6BDB", chromeDownloads = "53aa5d82-1204-4d1b-b640-13a11f6096ba", edgeDatabase = "F2451503-CF67-401c-B6EB-1B933781939A", edgeDownloads = "452BA196-319E-4AE4-BB10-CB1118838062";

            Analyser.AnalyserResult before = Analyse(true, false);
            // Findings come in this order: Chrome history and downloads, then Firefox history,
            // then the two Edge categories. The unreadable Edge file still yields findings.
            Assert.Equal(new[] { chromeHistory, chromeDownloads, firefoxHistory, edgeDatabase, edgeDownloads }.Select(i => new Guid(i)), before.Findings.Select(f => f.Task.Id));
            // The Edge downloads object is reported Failed, because its History file cannot be
            // read as a database.
            var edge = Analyser.cachedReport.Tasks.Single(t => t.Id == new Guid(edgeDownloads)).Objects.Single();
            Assert.Equal(XmlObjectResult.Failed, edge.Result);

            // Only Firefox history and Chrome downloads are executed; the other findings are left
            // alone.
            foreach (var finding in before.Findings.Where(f => f.Task.Id == new Guid(firefoxHistory) || f.Task.Id == new Guid(chromeDownloads)))
            {
                TasksToExecute.Add(finding.Task);
            }
            TasksToExecute.Execute(NativeMethods.ESafeEraseMethode.SingleZeroPass, false, CancellationToken.None);

            // After execution those two categories are no longer found, while Chrome history and
            // both Edge categories still are.
            Analyser.AnalyserResult after = Analyse(true, false);
            Assert.Equal(new[] { chromeHistory, edgeDatabase, edgeDownloads }.Select(i => new Guid(i)), after.Findings.Select(f => f.Task.Id));
            // Both database files still exist: these categories remove rows, not the files.
            Assert.True(File.Exists(places) && File.Exists(history));
        }

        [Fact]
        public void FreeSpaceOfEachVolumeIsFoundForWiping()
        {
            // LoopVolume supplies a mounted volume whose mount point has to appear among the
            // targets of free space wiping.
            using var volume = new LoopVolume();
            using var home = new TempHome();

            Analyser.AnalyserResult result = Analyse(false, false, freeSpace: true);

            var finding = Assert.Single(result.Findings);
            Assert.Same(FreeSpaceWipingTask.Instance, finding.Task);
            // The analysis fills the selection of the FreeSpaceWipingTask singleton with volumes,
            // matched here by mnemonic name.
            Assert.Contains(FreeSpaceWipingTask.Instance.UserSelectedFileSystemObjects, v => v.ObjectMnemonicName == volume.MountPoint);
            var listed = Analyser.cachedReport.Tasks.Single().Objects.Single(o => o.Path == volume.MountPoint);
            // The listed size has to equal the free space that DriveInfo reports for the same
            // mount point.
            Assert.Equal(new DriveInfo(volume.MountPoint).TotalFreeSpace, listed.Size);
            // The task is a shared singleton, so its selection is cleared to keep later tests
            // independent of this one.
            FreeSpaceWipingTask.Instance.UserSelectedFileSystemObjects.Clear();
        }

        /// <summary>
        /// Writes 3000 one-byte temp files, which makes an analysis of Windows files take long
        /// enough for a cancel to land while it runs.
        /// </summary>
        private static void WriteTempFiles()
        {
            for (int i = 0; i < 3000; i++)
            {
                File.WriteAllText(Path.Combine(Path.GetTempPath(), "t" + i + ".tmp"), "x");
            }
        }

        [Fact]
        public void CancelledAnalysisEndsCancelled()
        {
            using var home = new TempHome();
            WriteTempFiles();

            Analyser.AnalyserResult result = Analyse(true, true, cancelAtOnce: true);

            Assert.Equal(OperationState.Cancelled, result.State);
            // Both the returned result and the Analyser's static _currentAnalyserResult have to
            // end Cancelled.
            Assert.Equal(OperationState.Cancelled, Analyser._currentAnalyserResult.State);
        }

        /// <summary>
        /// True only when the file loads as an XmlReport. A half-written or foreign file either
        /// throws or gives null, and then counts as not saved.
        /// </summary>
        private static bool Saved(string path)
        {
            try
            {
                return XmlReport.Load(path) != null;
            }
            catch (Exception)
            {
                return false;
            }
        }

        [Fact]
        public void CancelledAnalysisLeavesTheNextOnesResultAndReport()
        {
            using var home = new TempHome();
            WriteTempFiles();

            // Started without waiting and cancelled at once; no handler of this test is attached
            // to its finish event.
            Analyser.StartAnalysis(new Analyser.AnalyserParameter { AnalyseForUndeletedWindowsAndAppFiles = true });
            Analyser.CancelAnalyzeProcess();

            // The next analysis starts while the cancelled one may still be running.
            Analyser.AnalyserResult result = Analyse(false, false);
            // The cancelled analysis, slowed by the temporary files, ends late: once its report is saved in full.
            Assert.True(SpinWait.SpinUntil(() => Directory.GetFiles(Settings.Default.ReportsFolder).Count(Saved) == 2, 60000));

            Assert.Equal(OperationState.Finished, result.State);
            // cachedReport has to hold the second run's successful report, not the cancelled run's
            // report.
            Assert.Equal(XmlReportStatus.Success, Analyser.cachedReport.Status);
        }

        [Fact]
        public void UnsavableReportEndsTheAnalysisFailed()
        {
            using var home = new TempHome();
            // ReportsFolder points at a file, so the report cannot be saved. The analysis then
            // ends Failed and leaves cachedReport null.
            Settings.Default.ReportsFolder = home.Write("Reports", "a file, not a folder");

            Analyser.AnalyserResult result = Analyse(false, false);

            Assert.Equal(OperationState.Failed, result.State);
            Assert.Null(Analyser.cachedReport);
        }
    }
}
