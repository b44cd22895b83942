using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using System.Security.Principal;
using QUALERIO.Function.Task;

namespace FunctionCore
{
    /// <summary>
    /// Calls into the system and services of the engine.
    /// </summary>
    public static partial class ManagedMethods
    {
        #region Recycle bin

        /// <summary>
        /// The entries (files and folders) of the recycle bin. On Windows they are the entries of
        /// <c>$Recycle.Bin\&lt;SID&gt;</c> on every ready drive: the current user's folder, or every
        /// user's folder when <paramref name="allUsers"/> (which needs administrator rights); the
        /// folder's desktop.ini is left out. Elsewhere they are the entries of the user's freedesktop
        /// trash (<c>Trash/files</c> in the user's data folder, XDG_DATA_HOME), which only its owner
        /// reaches, so <paramref name="allUsers"/> changes nothing there.
        /// </summary>
        public static string[] ListTrashFiles(bool allUsers)
        {
            if (!RuntimeInformation.IsOSPlatform(OSPlatform.Windows))
            {
                return WindowsDataTargets.Entries(TrashFolder("files")).ToArray();
            }
            string sid;
            using (WindowsIdentity identity = WindowsIdentity.GetCurrent())
            {
                sid = identity.User.Value;
            }
            var entries = new List<string>();
            foreach (string root in WindowsDataTargets.DriveRoots())
            {
                string bin = Path.Combine(root, "$Recycle.Bin");
                IEnumerable<string> users = allUsers ? WindowsDataTargets.Entries(bin).Where(Directory.Exists) : new[] { Path.Combine(bin, sid) };
                entries.AddRange(users.SelectMany(u => WindowsDataTargets.Entries(u)).Where(e => !string.Equals(Path.GetFileName(e), "desktop.ini", StringComparison.OrdinalIgnoreCase)));
            }
            return entries.ToArray();
        }

        /// <summary>
        /// An entry (<c>files</c>, <c>info</c>, <c>directorysizes</c>) of the user's freedesktop trash.
        /// </summary>
        internal static string TrashFolder(string part)
        {
            return Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData, Environment.SpecialFolderOption.DoNotVerify), "Trash", part);
        }

        #endregion
    }
}
