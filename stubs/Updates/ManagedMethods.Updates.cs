// Stand-in for the update server of the product's maker, which is not rebuilt here. The versions on
// offer are read from the manifest that the setting UpdateLocation names (a file path or an http URL
// on this machine's loopback address; the README states the format). Starting the maker's updater is
// not rebuilt either: every call only checks.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net.Http;
using QUALERIO.Function.Properties;

namespace FunctionCore
{
    public static partial class ManagedMethods
    {
        #region Updates

        /// <summary>
        /// Compares the versions on offer with the running one. Exactly one of the out values is true
        /// when something newer is on offer: <paramref name="updateAvailable"/> for a newer build of
        /// the running major version only, <paramref name="upgradeAvailable"/> for a newer major
        /// version only, <paramref name="bothAvailable"/> for both. False when no version can be read
        /// from the manifest.
        /// </summary>
        public static bool CheckForUpdates(int mode, bool checkOnly, out bool updateAvailable, out bool upgradeAvailable, out bool bothAvailable)
        {
            updateAvailable = upgradeAvailable = bothAvailable = false;
            List<Version> offered = ReadOfferedVersions(Settings.Default.UpdateLocation);
            if (offered == null)
            {
                return false;
            }
            Version running = Normalize(Version.Parse(Constants.AssemblyFileVersion));
            bool update = offered.Any(v => v.Major == running.Major && v > running);
            bool upgrade = offered.Any(v => v.Major > running.Major);
            updateAvailable = update && !upgrade;
            upgradeAvailable = upgrade && !update;
            bothAvailable = update && upgrade;
            ServiceInterface.WriteToLog("Update check (mode " + mode + (checkOnly ? string.Empty : ", updater not available") + "): update " + update + ", upgrade " + upgrade);
            return true;
        }

        /// <summary>
        /// The versions listed at <paramref name="location"/>, or null when it cannot be read, is
        /// not on this machine, lists no version or holds a line that is no version.
        /// </summary>
        private static List<Version> ReadOfferedVersions(string location)
        {
            if (string.IsNullOrWhiteSpace(location))
            {
                return null;
            }
            string text;
            try
            {
                Uri.TryCreate(location, UriKind.Absolute, out Uri uri);
                bool web = uri != null && (uri.Scheme == Uri.UriSchemeHttp || uri.Scheme == Uri.UriSchemeHttps);
                if (uri != null && (uri.IsUnc || (web ? !uri.IsLoopback : !uri.IsFile)))
                {
                    ServiceInterface.WriteToLog("Update location refused: " + location);
                    return null;
                }
                if (web)
                {
                    using (var client = new HttpClient(new HttpClientHandler { AllowAutoRedirect = false, UseProxy = false }) { Timeout = TimeSpan.FromSeconds(10) })
                    {
                        text = client.GetStringAsync(uri).GetAwaiter().GetResult();
                    }
                }
                else
                {
                    text = File.ReadAllText(uri != null ? uri.LocalPath : location);
                }
            }
            catch (Exception ex) when (ex is IOException || ex is UnauthorizedAccessException || ex is HttpRequestException || ex is OperationCanceledException || ex is ArgumentException || ex is NotSupportedException)
            {
                Helper.LogException(ex);
                return null;
            }
            var versions = new List<Version>();
            foreach (string line in text.Split('\n').Select(l => l.Trim()).Where(l => l.Length > 0 && !l.StartsWith("#", StringComparison.Ordinal)))
            {
                if (!Version.TryParse(line, out Version version))
                {
                    return null;
                }
                versions.Add(Normalize(version));
            }
            return versions.Count > 0 ? versions : null;
        }

        /// <summary>
        /// The version with missing parts as 0, so 1.2 and 1.2.0.0 compare equal.
        /// </summary>
        private static Version Normalize(Version v)
        {
            return new Version(v.Major, v.Minor, Math.Max(v.Build, 0), Math.Max(v.Revision, 0));
        }

        #endregion
    }
}
