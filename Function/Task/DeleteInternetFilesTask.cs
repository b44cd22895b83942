/*
 * Builds, once at first use, one child task per kind of data for each browser whose profile
 * folders exist, and shreds or cleans that data when a child runs. DetectBrowsers clears the
 * children, then AddChromium and AddFirefox read each browser's last-run version and hand
 * per-category tuples to AddBrowser, which creates a BrowserDataTask for each. Profile lists are
 * kept as functions, so each child re-lists the profile folders when it looks for targets, while
 * the version and its support flag are fixed at detection. A child shreds every entry it finds,
 * except the file named by its BrowserDatabase, which that database cleans instead.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using FunctionCore;

namespace QUALERIO.Function.Task
{
    /// <summary>
    /// Browser data: holds, for each browser found installed (Chrome, Firefox, Edge), one task per
    /// kind of data (history, download history, cookies, cache, passwords, bookmarks), the tasks
    /// of one browser next to each other.
    /// </summary>
    public class DeleteInternetFilesTask : BaseTask
    {
        #region Chromium files (listed before Instance, which uses them)

        /// <summary>
        /// Each name passed to Databases comes back with its -journal, -wal and -shm files, so one
        /// name here yields four entries.
        /// </summary>
        private static readonly string[] ChromiumHistoryDatabase = Databases("History");
        /// <summary>
        /// The session and tab names are concatenated as they are, not passed through Databases, so
        /// no journal names are added for them.
        /// </summary>
        private static readonly string[] ChromiumHistoryOther = Databases("Visited Links", "Top Sites", "Shortcuts", "Favicons", "Network Action Predictor")
            .Concat(new[] { "Sessions", "Current Session", "Last Session", "Current Tabs", "Last Tabs" }).ToArray();
        private static readonly string[] ChromiumDownloads = { "DownloadMetadata" };
        /// <summary>
        /// A relative path like Network/Cookies is later combined with each profile folder, so it
        /// reaches the file one level below the profile.
        /// </summary>
        private static readonly string[] ChromiumCookies = Databases("Cookies", "Extension Cookies", Path.Combine("Network", "Cookies"));
        private static readonly string[] ChromiumCache = { "Cache", "Code Cache", "GPUCache", "Media Cache" };
        private static readonly string[] ChromiumPasswords = Databases("Login Data", "Login Data For Account");
        private static readonly string[] ChromiumBookmarks = { "Bookmarks", "Bookmarks.bak" };

        #endregion

        #region Construction

        /// <summary>
        /// Private, and called only by the Instance initializer; detection runs here, so the
        /// children reflect the folders present when the type is first used.
        /// </summary>
        private DeleteInternetFilesTask()
            : base(new Guid("9A1C2B3D-4E5F-4A6B-8C7D-0E1F2A3B4C5D"), Strings.DeleteInternetFilesTaskName, Strings.DeleteInternetFilesTaskDescription)
        {
            this.DetectBrowsers();
        }

        /// <summary>The one instance.</summary>
        public static DeleteInternetFilesTask Instance { get; } = new DeleteInternetFilesTask();

        #endregion

        #region Detection

        /// <summary>
        /// Looks for the browsers in the user's profile folders and rebuilds the child tasks.
        /// </summary>
        internal void DetectBrowsers()
        {
            // Clearing first lets DetectBrowsers run again without duplicating children; a browser
            // whose folders have vanished then gets none.
            this.ChildTasks.Clear();
            // DoNotVerify returns the path even when the folder does not exist; missing folders
            // are handled later by SubFolders returning nothing.
            string local = Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData, Environment.SpecialFolderOption.DoNotVerify);
            string roaming = Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData, Environment.SpecialFolderOption.DoNotVerify);

            // In this call all history files form one History category, while the second
            // AddChromium call splits the same files into HistoryDatabase and HistoryOther, each
            // with its own id and resources.
            this.AddChromium("Google Chrome", "chrome", 30, Path.Combine(local, "Google", "Chrome", "User Data"),
                ("AF431905-235A-4337-9175-ED96F73A6BDB", "History", ChromiumHistoryDatabase.Concat(ChromiumHistoryOther).ToArray()),
                ("53aa5d82-1204-4d1b-b640-13a11f6096ba", "DownloadHistory", ChromiumDownloads),
                ("3FA42A6B-496E-41c9-ABF4-BA5CDCCF5093", "Cookies", ChromiumCookies),
                ("1EEDD796-26D4-4f08-9170-968BAFFBE85A", "Cache", ChromiumCache),
                ("B3D6ACA9-81E2-4aa1-9EEB-D6555A93457B", "Passwords", ChromiumPasswords),
                ("A39BFB92-6A82-43f2-9F9E-8A8052BA29DA", "Bookmarks", ChromiumBookmarks));

            // Both roots are needed because the cache category looks in the local folder whose
            // name matches each roaming profile.
            this.AddFirefox(Path.Combine(roaming, "Mozilla", "Firefox", "Profiles"), Path.Combine(local, "Mozilla", "Firefox", "Profiles"));

            this.AddChromium("Microsoft Edge", "msedge", 79, Path.Combine(local, "Microsoft", "Edge", "User Data"),
                ("F2451503-CF67-401c-B6EB-1B933781939A", "HistoryDatabase", ChromiumHistoryDatabase),
                ("68C8094D-92B2-4664-9328-D733016DA2AB", "HistoryOther", ChromiumHistoryOther),
                ("452BA196-319E-4AE4-BB10-CB1118838062", "DownloadHistory", ChromiumDownloads),
                ("512FFC26-3417-496a-9D04-9E7BCD20DE09", "Cookies", ChromiumCookies),
                ("CE1A1A48-1109-4852-9B63-D1BE6AE07DF9", "Cache", ChromiumCache),
                ("DE666B05-ED4B-4bea-A16A-50B3B6A3ADC3", "Passwords", ChromiumPasswords),
                ("0914DC01-88C1-4821-80C2-9E4BBF1C3363", "Bookmarks", ChromiumBookmarks));
        }

        /// <summary>
        /// A Chromium browser: its profiles are "Default" and "Profile N" in its User Data folder,
        /// whose "Last Version" file holds the version last run.
        /// </summary>
        private void AddChromium(string program, string process, int minimumMajor, string userData, params (string Id, string Category, string[] Entries)[] categories)
        {
            // Only Default and names starting with "Profile " count, so "Profile 2" is taken and
            // "System Profile" is not.
            Func<IEnumerable<string>> profiles = () => SubFolders(userData).Where(p => Path.GetFileName(p) == "Default" || Path.GetFileName(p).StartsWith("Profile ", StringComparison.Ordinal));
            string versionFile = Path.Combine(userData, "Last Version");
            // A missing Last Version file gives an empty version, which AddBrowser treats as
            // unsupported.
            string version = File.Exists(versionFile) ? File.ReadAllText(versionFile).Trim() : string.Empty;
            // Only the DownloadHistory category gets a database, so its task cleans that
            // database's file instead of shredding it; the other categories shred everything they
            // find.
            this.AddBrowser(program, process, version, minimumMajor, categories.Select(c => (c.Id, c.Category, profiles, c.Entries, c.Category == "DownloadHistory" ? BrowserDatabase.ChromiumDownloads : null)));
        }

        /// <summary>
        /// Firefox: every folder under Profiles is a profile, its cache lies in the profile of the
        /// same name in the local Profiles folder, and the compatibility.ini written last holds the
        /// version last run ("LastVersion=121.0_20231211174248/...").
        /// </summary>
        private void AddFirefox(string roamingProfiles, string localProfiles)
        {
            Func<IEnumerable<string>> profiles = () => SubFolders(roamingProfiles);
            // A cache profile is the local folder with the same name as a roaming profile, e.g.
            // roaming Profiles/abc.default maps to local Profiles/abc.default, whether or not that
            // folder exists.
            Func<IEnumerable<string>> cacheProfiles = () => profiles().Select(p => Path.Combine(localProfiles, Path.GetFileName(p)));
            // With several profiles, sorting their compatibility.ini files newest first and taking
            // the first LastVersion line picks the most recently written one;
            // "LastVersion=115.2_X" splits at '_' to "115.2".
            string version = profiles()
                .Select(p => new FileInfo(Path.Combine(p, "compatibility.ini")))
                .Where(f => f.Exists)
                .OrderByDescending(f => f.LastWriteTimeUtc)
                .SelectMany(f => File.ReadAllLines(f.FullName))
                .Where(l => l.StartsWith("LastVersion=", StringComparison.Ordinal))
                .Select(l => l.Substring("LastVersion=".Length).Split('_')[0].Trim())
                .FirstOrDefault() ?? string.Empty;
            // Every category looks in the roaming profiles except Cache, which uses the local
            // ones.
            this.AddBrowser("Mozilla Firefox", "firefox", version, 32, new[]
            {
                ("5114AE58-3E65-45c5-BE99-41CB93D631F8", "History", profiles, Databases("favicons.sqlite").Concat(new[] { "sessionstore.jsonlz4", "sessionstore-backups" }).ToArray(), BrowserDatabase.FirefoxHistory),
                ("375760D8-9BBC-4697-9CA4-E28777FEE656", "DownloadHistory", profiles, Databases("downloads.sqlite").Concat(new[] { "downloads.json" }).ToArray(), BrowserDatabase.FirefoxDownloads),
                ("45232718-1422-4edf-83BC-A431C6C8AE34", "Cookies", profiles, Databases("cookies.sqlite"), null),
                ("6B1D499B-CB60-4f23-A5DD-AC8CA0630AB3", "Cache", cacheProfiles, new[] { "cache2" }, null),
                ("4FC76DA0-6A89-4a3e-83C4-D4DF05DE22BF", "Passwords", profiles, Databases("signons.sqlite").Concat(new[] { "logins.json", "logins-backup.json" }).ToArray(), null),
                ("DD9D585D-18FE-4BEA-9EDB-1FB004A82417", "Bookmarks", profiles, new[] { "bookmarkbackups", "bookmarks.html" }, BrowserDatabase.FirefoxBookmarks)
            });
        }

        /// <summary>
        /// Adds the tasks of a browser that has at least one profile; its version is supported from
        /// <paramref name="minimumMajor"/> on, an unreadable version is not.
        /// </summary>
        private void AddBrowser(string program, string process, string version, int minimumMajor, IEnumerable<(string Id, string Category, Func<IEnumerable<string>> Profiles, string[] Entries, BrowserDatabase Database)> categories)
        {
            // Materialised so the categories are enumerated once and the first can be tested.
            var list = categories.ToList();
            // Presence is judged by the first category's profile folders only; with none, the
            // browser adds no children.
            if (!list[0].Profiles().Any())
            {
                return;
            }
            // The major version is the leading digits: "120.0.6099" gives 120, "115.2" gives 115,
            // and an empty or non-numeric start gives an empty string, so TryParse fails and
            // supported is false.
            string digits = new string(version.TakeWhile(char.IsDigit).ToArray());
            // With minimumMajor 79, a major version of 120 is supported and 78 is not; an
            // unsupported browser still gets its children, only flagged as such.
            bool supported = int.TryParse(digits, out int major) && major >= minimumMajor;
            foreach (var category in list)
            {
                // Resource keys are built from the category, e.g. Cookies gives BrowserCookiesName
                // and BrowserCookiesDescription, so every category used above needs both entries,
                // whose {0} takes the program name.
                string name = string.Format(Strings.ResourceManager.GetString("Browser" + category.Category + "Name", Strings.Culture), program);
                string description = string.Format(Strings.ResourceManager.GetString("Browser" + category.Category + "Description", Strings.Culture), program);
                // Each child keeps the profile function, not a list, so its targets follow the
                // folders present when it runs.
                this.ChildTasks.Add(new BrowserDataTask(new Guid(category.Id), name, description, this, program, version, supported, process, category.Profiles, category.Entries, category.Database));
            }
        }

        private static IEnumerable<string> SubFolders(string folder)
        {
            // Ordinal sorting keeps profile and target order the same on every run; a missing
            // folder yields no profiles rather than an error.
            return Directory.Exists(folder) ? Directory.GetDirectories(folder).OrderBy(f => f, StringComparer.Ordinal) : Enumerable.Empty<string>();
        }

        /// <summary>A database file with the journal files that hold parts of its content.</summary>
        private static string[] Databases(params string[] names)
        {
            // Example: Databases("Cookies") gives Cookies, Cookies-journal, Cookies-wal and
            // Cookies-shm, in that order for each name.
            return names.SelectMany(n => new[] { n, n + "-journal", n + "-wal", n + "-shm" }).ToArray();
        }

        #endregion
    }

    /// <summary>
    /// One kind of data of one browser: its targets are the existing files and folders of that kind
    /// in the browser's profile folders, shredded when the task runs, and the database it shares
    /// with another kind, from which it removes only its own rows.
    /// </summary>
    internal sealed class BrowserDataTask : BaseTask
    {
        #region Fields

        /// <summary>
        /// Called again at each FindTargets, so profiles created after detection are included.
        /// </summary>
        private readonly Func<IEnumerable<string>> profiles;
        private readonly string[] entries;
        /// <summary>
        /// Null for categories that only shred; otherwise it names the one file that is cleaned
        /// instead of shredded.
        /// </summary>
        private readonly BrowserDatabase database;

        #endregion

        #region Construction

        internal BrowserDataTask(Guid id, string name, string description, BaseTask parent, string program, string version, bool supported, string process, Func<IEnumerable<string>> profiles, string[] entries, BrowserDatabase database)
            : base(id, name, description)
        {
            this.Parent = parent;
            this.ProgramName = program;
            this.DisplayProgramVersion = version;
            this.InstalledProgramMajorVersionIsSupported = supported;
            // Set unconditionally, since AddBrowser creates children only for a browser that has
            // profiles.
            this.ProgramIsInstalled = true;
            this.ProcessNames = new[] { process };
            this.profiles = profiles;
            this.entries = entries;
            this.database = database;
        }

        #endregion

        #region Targets

        /// <inheritdoc />
        protected override IEnumerable<XmlFileSystemObject> FindTargets()
        {
            // The database file is appended to the names so it is found like any entry; Execute
            // then tells it apart by name.
            string[] names = this.database == null ? this.entries : this.entries.Concat(new[] { this.database.Name }).ToArray();
            // Every name is tried in every profile, e.g. 2 profiles and 4 names give 8 candidate
            // paths, of which only the existing ones become targets.
            return XmlFileSystemObject.FromExistingPaths(this.profiles().SelectMany(p => names.Select(e => Path.Combine(p, e))));
        }

        /// <inheritdoc />
        protected internal override void Execute(TaskRun run, IList<XmlFileSystemObject> targets)
        {
            foreach (XmlFileSystemObject target in targets)
            {
                // Matching is by file name alone and ignores case, so the database file in every
                // profile goes to Clean, while every other target is shredded.
                if (this.database != null && string.Equals(Path.GetFileName(target.ObjectPath), this.database.Name, StringComparison.OrdinalIgnoreCase))
                {
                    this.database.Clean(run, target.ObjectPath);
                }
                else
                {
                    run.Shred(target);
                }
            }
        }

        #endregion
    }
}
