/*
 * Tests of browser detection and of the browser cleaning categories of DeleteInternetFilesTask.
 * Profile folders and SQLite databases are built under a temporary home with Put and Sql.
 * DetectBrowsers then rebuilds the child tasks, and a single child is queued and executed with a
 * single zero pass. Database categories are checked by counting the rows left in each table and by
 * searching the raw file bytes, so removed text must not survive anywhere in the file.
 * PlacesTables, ChromiumDownloadTables and Sql are internal and are also used by AnalyserTests.
 */
using System;
using System.IO;
using System.Linq;
using System.Threading;
using FunctionCore;
using Microsoft.Data.Sqlite;
using QUALERIO.Function.Task;
using QUALERIO.Function.Xml;
using Xunit;

namespace QUALERIO.Function.Tests
{
    public class BrowserDataTests
    {
        /// <summary>
        /// Both properties use DoNotVerify, so the paths resolve before the profile folders exist.
        /// </summary>
        private static string Local => Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData, Environment.SpecialFolderOption.DoNotVerify);
        private static string Roaming => Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData, Environment.SpecialFolderOption.DoNotVerify);

        /// <summary>Writes a file below the (temporary) home's profile folders.</summary>
        private static string Put(string root, string relative, string content = "data")
        {
            // Missing parent folders are created first, so a relative path of any depth works; an
            // existing file is overwritten.
            string path = Path.Combine(root, relative);
            Directory.CreateDirectory(Path.GetDirectoryName(path));
            File.WriteAllText(path, content);
            return path;
        }

        /// <summary>
        /// Builds Chrome with two profiles, Firefox with its profile in Roaming and its cache in
        /// Local, and Edge with one profile. Each browser gets a version file in its own format.
        /// </summary>
        private static void MakeProfiles()
        {
            // The trailing newline is not part of the version; the test expects "120.0.6099.130"
            // without it.
            Put(Local, "Google/Chrome/User Data/Last Version", "120.0.6099.130\n");
            Put(Local, "Google/Chrome/User Data/Default/History");
            Put(Local, "Google/Chrome/User Data/Default/Network/Cookies");
            Put(Local, "Google/Chrome/User Data/Default/Network/Cookies-journal");
            Put(Local, "Google/Chrome/User Data/Profile 1/Cookies");
            Put(Local, "Google/Chrome/User Data/Profile 1/Bookmarks");
            // LastVersion carries a build suffix after the underscore, and the test expects only
            // 121.0 as the displayed version.
            Put(Roaming, "Mozilla/Firefox/Profiles/x1.default/compatibility.ini", "[Compatibility]\nLastVersion=121.0_20231211174248/20231211174248\n");
            Put(Roaming, "Mozilla/Firefox/Profiles/x1.default/cookies.sqlite");
            Put(Roaming, "Mozilla/Firefox/Profiles/x1.default/places.sqlite");
            // One cache file of 11 bytes, the length of "cached page", which becomes the expected
            // size of the cache2 directory.
            Put(Local, "Mozilla/Firefox/Profiles/x1.default/cache2/entries/A1", "cached page");
            // With this Edge version, the last Edge child reports its major version as
            // unsupported.
            Put(Local, "Microsoft/Edge/User Data/Last Version", "78.0.276.19");
            Put(Local, "Microsoft/Edge/User Data/Default/Cookies");
        }

        [Fact]
        public void InstalledBrowsersAreListedAdjacentWithVersionAndIds()
        {
            using var home = new TempHome();
            // With no profile folders present, detection yields no child tasks at all.
            DeleteInternetFilesTask.Instance.DetectBrowsers();
            Assert.Empty(DeleteInternetFilesTask.Instance.ChildTasks);

            MakeProfiles();
            DeleteInternetFilesTask.Instance.DetectBrowsers();

            var children = DeleteInternetFilesTask.Instance.ChildTasks;
            // Children are grouped by browser in the order Chrome, Firefox, Edge, with 6, 6 and 7
            // categories, 19 in all. Each child's name contains its program name.
            Assert.Equal(Enumerable.Repeat("Google Chrome", 6).Concat(Enumerable.Repeat("Mozilla Firefox", 6)).Concat(Enumerable.Repeat("Microsoft Edge", 7)), children.Select(c => c.ProgramName));
            Assert.All(children, c => Assert.Same(DeleteInternetFilesTask.Instance, c.Parent));
            Assert.All(children, c => Assert.Contains(c.ProgramName, c.Name));
            var chrome = children.First(c => c.Id == new Guid("AF431905-235A-4337-9175-ED96F73A6BDB"));
            // The Chrome version comes from Last Version without the newline, is supported, and
            // the category names exactly one process, chrome.
            Assert.Equal(("120.0.6099.130", true, "chrome"), (chrome.DisplayProgramVersion, chrome.InstalledProgramMajorVersionIsSupported, chrome.ProcessNames.Single()));
            var firefoxCache = children.First(c => c.Id == new Guid("6B1D499B-CB60-4f23-A5DD-AC8CA0630AB3"));
            Assert.Equal(("121.0", true), (firefoxCache.DisplayProgramVersion, firefoxCache.InstalledProgramMajorVersionIsSupported));
            var cache = firefoxCache.PredefinedAndUserTargetObjects.Single();
            // The Firefox cache category targets the whole cache2 directory in Local as one
            // object, sized by its single 11-byte file.
            Assert.Equal((XmlFileSystemObjectType.Directory, Path.Combine(Local, "Mozilla/Firefox/Profiles/x1.default/cache2"), 11L), (cache.ObjectType, cache.ObjectPath, cache.Size));
            var edgeHistory = children.Where(c => c.ProgramName == "Microsoft Edge").Take(2).Select(c => c.Id);
            // The first two Edge children have these two ids, in this order.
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
            // Three files match Cookies*: Default/Network/Cookies, its -journal file and Profile
            // 1/Cookies. All three are reported Erased.
            Assert.Equal(3, report.Tasks.Single().Objects.Count(o => o.Result == XmlObjectResult.Erased));
            string chrome = Path.Combine(Local, "Google/Chrome/User Data");
            // No Cookies file is left anywhere under Chrome's User Data, while other Chrome files
            // and the cookie files of Firefox and Edge remain.
            Assert.False(Directory.EnumerateFiles(chrome, "Cookies*", SearchOption.AllDirectories).Any());
            Assert.True(File.Exists(Path.Combine(chrome, "Default/History")));
            Assert.True(File.Exists(Path.Combine(chrome, "Profile 1/Bookmarks")));
            Assert.True(File.Exists(Path.Combine(Roaming, "Mozilla/Firefox/Profiles/x1.default/cookies.sqlite")));
            Assert.True(File.Exists(Path.Combine(Local, "Microsoft/Edge/User Data/Default/Cookies")));
        }

        /// <summary>The tables of Firefox's places.sqlite that the categories clean (moz_origins aside).</summary>
        internal const string PlacesTables = @"CREATE TABLE moz_places (id INTEGER PRIMARY KEY, url LONGVARCHAR, origin_id INTEGER);
                CREATE TABLE moz_historyvisits (id INTEGER PRIMARY KEY, place_id INTEGER, visit_type INTEGER);
                CREATE TABLE moz_inputhistory (place_id INTEGER, input LONGVARCHAR);
                CREATE TABLE moz_anno_attributes (id INTEGER PRIMARY KEY, name VARCHAR(32));
                CREATE TABLE moz_annos (id INTEGER PRIMARY KEY, place_id INTEGER, anno_attribute_id INTEGER, content LONGVARCHAR);
                CREATE TABLE moz_bookmarks (id INTEGER PRIMARY KEY, type INTEGER, fk INTEGER, parent INTEGER, title LONGVARCHAR, guid TEXT);";

        /// <summary>The download tables of the History database of Chrome and Edge.</summary>
        internal const string ChromiumDownloadTables = @"CREATE TABLE downloads (id INTEGER PRIMARY KEY, target_path LONGVARCHAR, tab_url VARCHAR);
                CREATE TABLE downloads_url_chains (id INTEGER, chain_index INTEGER, url LONGVARCHAR);
                CREATE TABLE downloads_slices (download_id INTEGER, offset INTEGER, received_bytes INTEGER);";

        /// <summary>Runs SQL on a database file (made when missing) and returns the first value.</summary>
        internal static string Sql(string path, string sql)
        {
            // The parent folder is created here because SQLite creates the database file but not
            // missing folders.
            Directory.CreateDirectory(Path.GetDirectoryName(path));
            // Pooling=False makes disposal release the file, so the code under test and
            // File.ReadAllBytes can use it afterwards.
            using var connection = new SqliteConnection("Data Source=" + path + ";Pooling=False");
            connection.Open();
            using var command = connection.CreateCommand();
            command.CommandText = sql;
            // Convert.ToString turns a null scalar, from statements that return no rows, into an
            // empty string.
            return Convert.ToString(command.ExecuteScalar());
        }

        /// <summary>
        /// Detects browsers after the test's files exist, queues the child with the given id, and
        /// returns the report of executing it.
        /// </summary>
        private static XmlReport RunBrowserTask(string id)
        {
            DeleteInternetFilesTask.Instance.DetectBrowsers();
            TasksToExecute.Add(DeleteInternetFilesTask.Instance.ChildTasks.Single(c => c.Id == new Guid(id)));
            return TasksToExecute.Execute(NativeMethods.ESafeEraseMethode.SingleZeroPass, false, CancellationToken.None);
        }

        [Fact]
        public void ChromiumDownloadHistoryRemovesOnlyTheDownloadsFromHistory()
        {
            using var home = new TempHome();
            string history = Path.Combine(Local, "Google/Chrome/User Data/Default/History");
            string metadata = Put(Local, "Google/Chrome/User Data/Default/DownloadMetadata");
            // History gets two visited urls and two downloads, each with a url chain; only the
            // first download has a slice.
            Sql(history, @"CREATE TABLE urls (id INTEGER PRIMARY KEY, url LONGVARCHAR);" + ChromiumDownloadTables + @"INSERT INTO urls (url) VALUES ('https://visited.example/one'), ('https://visited.example/two');
                INSERT INTO downloads VALUES (1, '/home/u/setup.exe', 'https://dl.example/a'), (2, '/home/u/paper.pdf', 'https://dl.example/b');
                INSERT INTO downloads_url_chains VALUES (1, 0, 'https://dl.example/setup.exe'), (2, 0, 'https://dl.example/paper.pdf');
                INSERT INTO downloads_slices VALUES (1, 0, 100);");

            XmlReport report = RunBrowserTask("53aa5d82-1204-4d1b-b640-13a11f6096ba");

            Assert.Equal(XmlReportStatus.Success, report.Status);
            // The urls table keeps both rows, while all three download tables end empty, so the
            // result reads "2|0|0|0".
            Assert.Equal("2|0|0|0", Sql(history, "SELECT (SELECT count(*) FROM urls) || '|' || (SELECT count(*) FROM downloads) || '|' || (SELECT count(*) FROM downloads_url_chains) || '|' || (SELECT count(*) FROM downloads_slices)"));
            // The raw bytes must not contain the download host, so old row contents left in freed
            // space would also fail the test.
            Assert.False(LoopVolume.Contains(File.ReadAllBytes(history), "dl.example"));
            // The DownloadMetadata file next to History is deleted as well.
            Assert.False(File.Exists(metadata));
        }

        /// <summary>
        /// Each case gives a task id, whether moz_origins exists, the expected
        /// urls|visits|annos|bookmarks|hosts after the run, and text that must be gone from the
        /// file bytes. In the first case a and dl, which have no bookmark, are removed along with
        /// all visits and the annotation. b and c keep their bookmarks and hosts, and host-a
        /// disappears.
        /// </summary>
        [Theory]
        [InlineData("5114AE58-3E65-45c5-BE99-41CB93D631F8", true, "b.example,c.example|0|0|4|host-b,host-c", "host-a")]
        [InlineData("5114AE58-3E65-45c5-BE99-41CB93D631F8", false, "b.example,c.example|0|0|4|", "a.example")]
        [InlineData("DD9D585D-18FE-4BEA-9EDB-1FB004A82417", true, "a.example,dl.example,b.example|3|1|2|host-a,host-dl,host-b", "host-c")]
        [InlineData("375760D8-9BBC-4697-9CA4-E28777FEE656", true, "a.example,b.example,c.example|2|0|4|host-a,host-b,host-c", "host-dl")]
        public void FirefoxCategoriesRemoveOnlyTheirRowsFromPlaces(string id, bool origins, string expected, string removed)
        {
            using var home = new TempHome();
            string places = Path.Combine(Roaming, "Mozilla/Firefox/Profiles/x1.default/places.sqlite");
            if (origins)
            {
                // Firefox 62 and later keep the host of each place in moz_origins.
                Sql(places, @"CREATE TABLE moz_origins (id INTEGER PRIMARY KEY, host TEXT);
                    INSERT INTO moz_origins VALUES (1, 'host-a'), (2, 'host-dl'), (3, 'host-b'), (4, 'host-c');");
            }
            // Places 1 to 4 are a, dl, b and c. a and b have visits of type 1, and dl has a visit
            // of type 7 plus a download annotation. Under the root and menu folders, b and c are
            // bookmarked. In the third case c and two bookmarks go; in the fourth only dl's visit
            // and annotation go.
            Sql(places, PlacesTables + @"INSERT INTO moz_places VALUES (1, 'a.example', 1), (2, 'dl.example', 2), (3, 'b.example', 3), (4, 'c.example', 4);
                INSERT INTO moz_historyvisits (place_id, visit_type) VALUES (1, 1), (2, 7), (3, 1);
                INSERT INTO moz_anno_attributes VALUES (1, 'downloads/destinationFileURI');
                INSERT INTO moz_annos VALUES (1, 2, 1, 'file:///home/u/file.zip');
                INSERT INTO moz_bookmarks VALUES (1, 2, NULL, 0, '', 'root________'), (2, 2, NULL, 1, 'menu', 'menu________'),
                    (3, 1, 3, 2, 'B', 'bookmarkB___'), (4, 1, 4, 2, 'C', 'bookmarkC___');");

            XmlReport report = RunBrowserTask(id);

            Assert.Equal(XmlReportStatus.Success, report.Status);
            // Without moz_origins, the last field of the query is empty, matching the trailing "|"
            // of the second case.
            string origin = origins ? "(SELECT group_concat(host) FROM moz_origins)" : "''";
            Assert.Equal(expected, Sql(places, "SELECT (SELECT group_concat(url) FROM moz_places) || '|' || (SELECT count(*) FROM moz_historyvisits) || '|' || (SELECT count(*) FROM moz_annos) || '|' || (SELECT count(*) FROM moz_bookmarks) || '|' || " + origin));
            Assert.False(LoopVolume.Contains(File.ReadAllBytes(places), removed));
        }
    }
}
