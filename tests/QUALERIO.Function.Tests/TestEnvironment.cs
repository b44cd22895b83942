/*
 * Builds the isolated environment the tests depend on: a home folder for the whole process set at
 * module load, a fresh home for each test, and a loop-mounted ext4 image for tests that inspect
 * raw disk bytes. Parallel test runs are switched off for the assembly because the tests change
 * process environment variables and shared static state such as Settings.Default and
 * TasksToExecute. TempHome saves and restores five variables around each test, and LoopVolume
 * calls mkfs.ext4, mount, sync and umount through its Run helper.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Runtime.CompilerServices;
using QUALERIO.Function.Properties;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace QUALERIO.Function.Tests
{
    /// <summary>
    /// Points the settings store at a folder of the test run before anything reads it.
    /// </summary>
    internal static class TestSetup
    {
        /// <summary>
        /// ModuleInitializer runs this before other code of the test assembly, so settings read
        /// before the first TempHome also land under this folder. The folder name carries the
        /// process id, and the folder is deleted recursively when the process exits.
        /// </summary>
        [ModuleInitializer]
        internal static void Init()
        {
            string home = Path.Combine(Path.GetTempPath(), "qualerio-tests-" + Environment.ProcessId);
            Directory.CreateDirectory(home);
            Environment.SetEnvironmentVariable("HOME", home);
            Environment.SetEnvironmentVariable("XDG_DATA_HOME", Path.Combine(home, ".local", "share"));
            Environment.SetEnvironmentVariable("XDG_CONFIG_HOME", Path.Combine(home, ".config"));
            AppDomain.CurrentDomain.ProcessExit += (sender, e) => Directory.Delete(home, true);
        }
    }

    /// <summary>
    /// A temporary home folder: HOME and the XDG folders point into it while it lives, and the
    /// settings start from their defaults with the reports folder inside it.
    /// </summary>
    public sealed class TempHome : IDisposable
    {
        /// <summary>
        /// TestSetup also sets HOME and the XDG data and config variables; the cache folder and
        /// TMPDIR are set only here.
        /// </summary>
        private static readonly string[] Variables = { "HOME", "XDG_DATA_HOME", "XDG_CONFIG_HOME", "XDG_CACHE_HOME", "TMPDIR" };
        /// <summary>
        /// Holds the values that were in place before this instance changed them. A missing
        /// variable is stored as null, and SetEnvironmentVariable with null removes it again when
        /// the values are restored.
        /// </summary>
        private readonly Dictionary<string, string> saved = new Dictionary<string, string>();

        public TempHome()
        {
            this.Root = Path.Combine(Path.GetTempPath(), "qualerio-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(this.Root);
            foreach (string name in Variables)
            {
                this.saved[name] = Environment.GetEnvironmentVariable(name);
            }
            Environment.SetEnvironmentVariable("HOME", this.Root);
            Environment.SetEnvironmentVariable("XDG_DATA_HOME", Path.Combine(this.Root, ".local", "share"));
            Environment.SetEnvironmentVariable("XDG_CONFIG_HOME", Path.Combine(this.Root, ".config"));
            Environment.SetEnvironmentVariable("XDG_CACHE_HOME", Path.Combine(this.Root, ".cache"));
            // On Unix Path.GetTempPath reads TMPDIR. While this instance lives, temp paths built
            // afterwards, such as those of a LoopVolume created after it, therefore fall inside
            // Root.
            Environment.SetEnvironmentVariable("TMPDIR", Directory.CreateDirectory(Path.Combine(this.Root, "tmp")).FullName + "/");
            // Settings go back to their defaults before ReportsFolder is moved into Root, so no
            // test sees values that an earlier test set.
            Settings.Default.Reset();
            Settings.Default.ReportsFolder = Path.Combine(this.Root, "Reports");
            // The queue is emptied both here and in Dispose, so tasks queued by a failed test do
            // not carry over.
            TasksToExecute.Clear();
        }

        public string Root { get; }

        /// <summary>Writes a file below the home folder and returns its path.</summary>
        public string Write(string relative, string content)
        {
            string path = Path.Combine(this.Root, relative);
            Directory.CreateDirectory(Path.GetDirectoryName(path));
            File.WriteAllText(path, content);
            return path;
        }

        public void Dispose()
        {
            TasksToExecute.Clear();
            foreach (var pair in this.saved)
            {
                Environment.SetEnvironmentVariable(pair.Key, pair.Value);
            }
            // Deletion is recursive, so every file the test wrote below Root goes with it.
            Directory.Delete(this.Root, true);
        }
    }

    /// <summary>
    /// A small ext4 file system in an image file, loop-mounted for the test and unmounted after.
    /// </summary>
    public sealed class LoopVolume : IDisposable
    {
        /// <summary>
        /// The long factors keep the size in 64 bits; the default is 8 × 1024 × 1024 = 8,388,608
        /// bytes. The 4096-byte block size is the value VolumeTests uses when it computes offsets
        /// inside the image.
        /// </summary>
        public LoopVolume(int megabytes = 8)
        {
            string folder = Path.Combine(Path.GetTempPath(), "qualerio-vol-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(folder);
            this.Image = Path.Combine(folder, "volume.img");
            this.MountPoint = Directory.CreateDirectory(Path.Combine(folder, "mnt")).FullName;
            using (var image = File.Create(this.Image))
            {
                image.SetLength(megabytes * 1024L * 1024L);
            }
            Run("mkfs.ext4", "-q -F -b 4096 -E nodiscard " + this.Image);
            Run("mount", "-o loop " + this.Image + " " + this.MountPoint);
        }

        public string Image { get; }

        public string MountPoint { get; }

        /// <summary>Flushes the file system so the image holds what was written.</summary>
        public void Sync()
        {
            Run("sync", "-f " + this.MountPoint);
        }

        /// <summary>Unmounts and returns the bytes of the image.</summary>
        public byte[] UnmountAndRead()
        {
            Run("umount", this.MountPoint);
            // Clearing the flag stops Dispose from unmounting a second time.
            this.mounted = false;
            return File.ReadAllBytes(this.Image);
        }

        private bool mounted = true;

        public void Dispose()
        {
            if (this.mounted)
            {
                // The -l option detaches lazily, so disposal does not fail if the mount point is
                // still in use.
                Run("umount", "-l " + this.MountPoint);
            }
            // The image and the mount point share one folder, which is removed here.
            Directory.Delete(Path.GetDirectoryName(this.Image), true);
        }

        /// <summary>
        /// Compares the raw bytes against the ASCII encoding of the marker.
        /// </summary>
        public static bool Contains(byte[] haystack, string marker)
        {
            byte[] needle = System.Text.Encoding.ASCII.GetBytes(marker);
            return haystack.AsSpan().IndexOf(needle) >= 0;
        }

        /// <summary>
        /// Throws with the command's error output when it exits with a non-zero code. The shredding
        /// tests also use it to run mkfifo.
        /// </summary>
        internal static void Run(string command, string arguments)
        {
            using var process = Process.Start(new ProcessStartInfo(command, arguments) { RedirectStandardError = true, RedirectStandardOutput = true });
            string error = process.StandardError.ReadToEnd();
            process.WaitForExit();
            if (process.ExitCode != 0)
            {
                throw new InvalidOperationException(command + " " + arguments + " failed: " + error);
            }
        }
    }
}
