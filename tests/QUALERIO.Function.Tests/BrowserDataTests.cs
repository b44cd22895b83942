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
    public class BrowserDataTests
    {
        private static string Local => Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData, Environment.SpecialFolderOption.DoNotVerify);
        private static string Roaming => Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData, Environment.SpecialFolderOption.DoNotVerify);

        /// <summary>Writes a file below the (temporary) home's profile folders.</summary>
        private static string Put(string root, string relative, string content = "data")
        {
            string path = Path.Combine(root, relative);
            Directory.CreateDirectory(Path.GetDirectoryName(path));
            File.WriteAllText(path, content);
            return path;
        }

        private static void MakeProfiles()
        {
            Put(Local, "Google/Chrome/User Data/Last Version", "120.0.6099.130\n");
            Put(Local, "Google/Chrome/User Data/Default/History");
            Put(Local, "Google/Chrome/User Data/Default/Network/Cookies");
            Put(Local, "Google/Chrome/User Data/Default/Network/Cookies-journal");
            Put(Local, "Google/Chrome/User Data/Profile 1/Cookies");
            Put(Local, "Google/Chrome/User Data/Profile 1/Bookmarks");
            Put(Roaming, "Mozilla/Firefox/Profiles/x1.default/compatibility.ini", "[Compatibility]\nLastVersion=121.0_20231211174248/20231211174248\n");
            Put(Roaming, "Mozilla/Firefox/Profiles/x1.default/cookies.sqlite");
            Put(Roaming, "Mozilla/Firefox/Profiles/x1.default/places.sqlite");
            Put(Local, "Mozilla/Firefox/Profiles/x1.default/cache2/entries/A1", "cached page");
            Put(Local, "Microsoft/Edge/User Data/Last Version", "78.0.276.19");
            Put(Local, "Microsoft/Edge/User Data/Default/Cookies");
        }

        [Fact]
        public void InstalledBrowsersAreListedAdjacentWithVersionAndIds()
        {
            using var home = new TempHome();
            DeleteInternetFilesTask.Instance.DetectBrowsers();
            Assert.Empty(DeleteInternetFilesTask.Instance.ChildTasks);

            MakeProfiles();
            DeleteInternetFilesTask.Instance.DetectBrowsers();

            var children = DeleteInternetFilesTask.Instance.ChildTasks;
            Assert.Equal(Enumerable.Repeat("Google Chrome", 6).Concat(Enumerable.Repeat("Mozilla Firefox", 6)).Concat(Enumerable.Repeat("Microsoft Edge", 7)), children.Select(c => c.ProgramName));
            Assert.All(children, c => Assert.Same(DeleteInternetFilesTask.Instance, c.Parent));
            Assert.All(children, c => Assert.Contains(c.ProgramName, c.Name));
            var chrome = children.First(c => c.Id == new Guid("AF431905-235A-4337-9175-ED96F73A6BDB"));
            Assert.Equal(("120.0.6099.130", true, "chrome"), (chrome.DisplayProgramVersion, chrome.InstalledProgramMajorVersionIsSupported, chrome.ProcessNames.Single()));
            var firefoxCache = children.First(c => c.Id == new Guid("6B1D499B-CB60-4f23-A5DD-AC8CA0630AB3"));
            Assert.Equal(("121.0", true), (firefoxCache.DisplayProgramVersion, firefoxCache.InstalledProgramMajorVersionIsSupported));
            var cache = firefoxCache.PredefinedAndUserTargetObjects.Single();
            Assert.Equal((XmlFileSystemObjectType.Directory, Path.Combine(Local, "Mozilla/Firefox/Profiles/x1.default/cache2"), 11L), (cache.ObjectType, cache.ObjectPath, cache.Size));
            var edgeHistory = children.Where(c => c.ProgramName == "Microsoft Edge").Take(2).Select(c => c.Id);
            Assert.Equal(new[] { new Guid("F2451503-CF67-401c-B6EB-1B933781939A"), new Guid("68C8094D-92B2-4664-9328-D733016DA2AB") }, edgeHistory);
            Assert.False(children.Last().InstalledProgramMajorVersionIsSupported);
        }

        [Fact]
        public void RunningChromeCookiesShredsOnlyItsCookieFiles()
        {
            using var home = new TempHome();
            MakeProfiles();
            DeleteInternetFilesTask.Instance.DetectBrowsers();
            var cookies = DeleteInternetFilesTask.Instance.ChildTasks.Single(c => c.Id == new Guid("3FA42A6B-496E-41c9-ABF4-BA5CDCCF5093"));

            Assert.True(TasksToExecute.Add(cookies));
            XmlReport report = TasksToExecute.Execute(NativeMethods.ESafeEraseMethode.SingleZeroPass, false, CancellationToken.None);

            Assert.Equal(XmlReportStatus.Success, report.Status);
            Assert.Equal(3, report.Tasks.Single().Objects.Count(o => o.Result == XmlObjectResult.Erased));
            string chrome = Path.Combine(Local, "Google/Chrome/User Data");
            Assert.False(Directory.EnumerateFiles(chrome, "Cookies*", SearchOption.AllDirectories).Any());
            Assert.True(File.Exists(Path.Combine(chrome, "Default/History")));
            Assert.True(File.Exists(Path.Combine(chrome, "Profile 1/Bookmarks")));
            Assert.True(File.Exists(Path.Combine(Roaming, "Mozilla/Firefox/Profiles/x1.default/cookies.sqlite")));
            Assert.True(File.Exists(Path.Combine(Local, "Microsoft/Edge/User Data/Default/Cookies")));
        }
    }
}
