using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using System.Security.Principal;

namespace FunctionCore
{
    /// <summary>
    /// Facts about the machine the engine runs on, and small file helpers.
    /// </summary>
    public static class Helper
    {
        #region Environment

        /// <summary>
        /// True when the program runs in the Windows preinstallation environment, which alone
        /// carries wpeutil.exe in its system folder.
        /// </summary>
        public static bool AmIPE()
        {
            string system = Environment.GetFolderPath(Environment.SpecialFolder.System);
            return !string.IsNullOrEmpty(system) && File.Exists(Path.Combine(system, "wpeutil.exe"));
        }

        /// <summary>
        /// True when the central management console BlueCon runs on this machine.
        /// </summary>
        public static bool AmIBlueCon()
        {
            return ProcessesFound(new[] { "BlueCon" });
        }

        /// <summary>
        /// True when the program runs with administrator rights (root outside Windows).
        /// </summary>
        public static bool UserIsAdministrator
        {
            get
            {
                if (RuntimeInformation.IsOSPlatform(OSPlatform.Windows))
                {
                    using (var identity = WindowsIdentity.GetCurrent())
                    {
                        return new WindowsPrincipal(identity).IsInRole(WindowsBuiltInRole.Administrator);
                    }
                }
                return geteuid() == 0;
            }
        }

        [DllImport("libc")]
        private static extern uint geteuid();

        /// <summary>
        /// True when a process with one of the names runs.
        /// </summary>
        public static bool ProcessesFound(IEnumerable<string> processNames)
        {
            if (processNames == null)
            {
                return false;
            }
            foreach (string name in processNames.Where(n => !string.IsNullOrEmpty(n)))
            {
                Process[] found = Process.GetProcessesByName(Path.GetFileNameWithoutExtension(name));
                foreach (Process process in found)
                {
                    process.Dispose();
                }
                if (found.Length > 0)
                {
                    return true;
                }
            }
            return false;
        }

        #endregion

        #region Files

        /// <summary>
        /// Writes the exception to the log.
        /// </summary>
        public static void LogException(Exception ex)
        {
            ServiceInterface.WriteToLog("Exception: " + ex);
        }

        /// <summary>
        /// Bytes of the files in a folder, with its subfolders unless <paramref name="topDirectoryOnly"/>;
        /// unreadable parts count nothing.
        /// </summary>
        public static long GetDirectorySize(string path, bool topDirectoryOnly)
        {
            long size = 0;
            try
            {
                var directory = new DirectoryInfo(path);
                foreach (FileInfo file in directory.EnumerateFiles())
                {
                    size += file.Length;
                }
                if (!topDirectoryOnly)
                {
                    foreach (DirectoryInfo sub in directory.EnumerateDirectories())
                    {
                        if ((sub.Attributes & FileAttributes.ReparsePoint) == 0)
                        {
                            size += GetDirectorySize(sub.FullName, false);
                        }
                    }
                }
            }
            catch (Exception ex) when (ex is IOException || ex is UnauthorizedAccessException)
            {
                LogException(ex);
            }
            return size;
        }

        #endregion
    }
}
