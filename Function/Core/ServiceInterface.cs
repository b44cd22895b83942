using System;
using System.Diagnostics;
using System.IO;

namespace FunctionCore
{
    /// <summary>
    /// Logging of the program and the engine, and measurements of the erase speed.
    /// </summary>
    public static class ServiceInterface
    {
        #region Fields

        private const string EngineLogName = "QUALERIOEngine.log";
        private const string DiskImageBaseLogName = "DiskImageBase.log";

        private static readonly object LogLock = new object();
        private static bool loggingEnabled;
        private static string logFolder;
        private static string edition = string.Empty;
        private static string engineLog;
        private static string diskImageBaseLog;

        #endregion

        #region Logging

        /// <summary>
        /// Switches logging on or off and names the folder and the edition written with each line.
        /// </summary>
        public static void SetLogging(bool enabled, string folder, string editionName)
        {
            lock (LogLock)
            {
                loggingEnabled = enabled;
                logFolder = folder;
                edition = editionName ?? string.Empty;
                if (!enabled)
                {
                    engineLog = null;
                    diskImageBaseLog = null;
                }
            }
        }

        /// <summary>Opens the engine log in the folder given to <see cref="SetLogging"/>.</summary>
        public static void InitQUALERIOEngineLog()
        {
            InitQUALERIOEngineLog2(logFolder);
        }

        /// <summary>Opens the disk log in the folder given to <see cref="SetLogging"/>.</summary>
        public static void InitDiskImageBaseLog()
        {
            InitDiskImageBaseLog2(logFolder);
        }

        /// <summary>Opens the engine log in <paramref name="folder"/>.</summary>
        public static void InitQUALERIOEngineLog2(string folder)
        {
            lock (LogLock)
            {
                engineLog = OpenLog(folder, EngineLogName);
            }
        }

        /// <summary>Opens the disk log in <paramref name="folder"/>.</summary>
        public static void InitDiskImageBaseLog2(string folder)
        {
            lock (LogLock)
            {
                diskImageBaseLog = OpenLog(folder, DiskImageBaseLogName);
            }
        }

        /// <summary>Closes the engine log.</summary>
        public static void DeInitQUALERIOEngineLog()
        {
            lock (LogLock)
            {
                engineLog = null;
            }
        }

        /// <summary>Closes the disk log.</summary>
        public static void DeInitDiskImageBaseLog()
        {
            lock (LogLock)
            {
                diskImageBaseLog = null;
            }
        }

        /// <summary>
        /// Appends a line to the engine log while logging is on and the log is open.
        /// </summary>
        public static void WriteToLog(string message)
        {
            Append(engineLog, message);
        }

        /// <summary>
        /// Appends a line about raw disk access to the disk log while logging is on and the log is open.
        /// </summary>
        internal static void WriteToDiskImageBaseLog(string message)
        {
            Append(diskImageBaseLog, message);
        }

        private static string OpenLog(string folder, string name)
        {
            if (!loggingEnabled || string.IsNullOrEmpty(folder))
            {
                return null;
            }
            try
            {
                Directory.CreateDirectory(folder);
                string path = Path.Combine(folder, name);
                File.AppendAllText(path, string.Empty);
                return path;
            }
            catch (Exception ex) when (ex is IOException || ex is UnauthorizedAccessException)
            {
                return null;
            }
        }

        private static void Append(string log, string message)
        {
            lock (LogLock)
            {
                if (!loggingEnabled || log == null)
                {
                    return;
                }
                try
                {
                    File.AppendAllText(log, string.Format("{0:yyyy-MM-dd HH:mm:ss.fff} [{1}] {2}{3}", DateTime.Now, edition, message, Environment.NewLine));
                }
                catch (Exception ex) when (ex is IOException || ex is UnauthorizedAccessException)
                {
                    // A log that cannot be written must not stop the work it describes.
                }
            }
        }

        #endregion

        #region Measurement

        /// <summary>
        /// Milliseconds one overwrite pass of a gigabyte takes at <paramref name="path"/>, measured by
        /// writing a sample file there and removing it; -1 when nothing can be written there.
        /// </summary>
        public static long GetMillisecondsForGigabyteDeletion(string path)
        {
            const int sampleSize = 16 * 1024 * 1024;
            const long gigabyte = 1024L * 1024 * 1024;
            var buffer = new byte[1024 * 1024];
            new Random().NextBytes(buffer);
            try
            {
                var watch = Stopwatch.StartNew();
                using (var stream = new FileStream(path, FileMode.Create, FileAccess.Write, FileShare.None, 4096, FileOptions.WriteThrough))
                {
                    for (int written = 0; written < sampleSize; written += buffer.Length)
                    {
                        stream.Write(buffer, 0, buffer.Length);
                    }
                    stream.Flush(true);
                }
                watch.Stop();
                return Math.Max(1, (long)(watch.Elapsed.TotalMilliseconds * gigabyte / sampleSize));
            }
            catch (Exception ex) when (ex is IOException || ex is UnauthorizedAccessException || ex is ArgumentException || ex is NotSupportedException)
            {
                return -1;
            }
            finally
            {
                try
                {
                    File.Delete(path);
                }
                catch (Exception ex) when (ex is IOException || ex is UnauthorizedAccessException || ex is ArgumentException || ex is NotSupportedException)
                {
                    WriteToLog("Sample could not be removed: " + ex.Message);
                }
            }
        }

        #endregion
    }
}
