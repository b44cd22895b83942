using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using FunctionCore;
using QUALERIO.Function.Properties;
using QUALERIO.Function.Xml;

namespace QUALERIO.Function
{
    /// <summary>Progress of a run of the queue.</summary>
    public class TaskProgressEventArgs : EventArgs
    {
        /// <summary>Name of the task at work.</summary>
        public string TaskName { get; set; }

        /// <summary>Object at work.</summary>
        public string CurrentObject { get; set; }

        /// <summary>Objects finished so far.</summary>
        public int ObjectsDone { get; set; }

        /// <summary>Objects of the whole run.</summary>
        public int ObjectsTotal { get; set; }

        /// <summary>Share of the run done, 0 to 100.</summary>
        public int Percent { get; set; }
    }

    /// <summary>
    /// One run of the queue as the tasks see it: the method, whether it only analyses, the stop
    /// request, the report being written and the progress. Files and folders are shredded here.
    /// </summary>
    public sealed class TaskRun
    {
        #region Fields

        private const int MaxListedObjects = 10000;
        private const int UnlockAttempts = 5;
        private const int UnlockDelayMilliseconds = 200;

        private readonly Action<TaskProgressEventArgs> progress;
        private readonly int objectsTotal;
        private int objectsDone;
        private int listed;
        private XmlReportTask current;
        private string currentTaskName;
        private (double Start, double Width) span = (0, 1);

        #endregion

        #region Construction

        internal TaskRun(NativeMethods.ESafeEraseMethode method, bool analyseOnly, CancellationToken token, XmlReport report, int objectsTotal, Action<TaskProgressEventArgs> progress)
        {
            this.Method = method;
            this.AnalyseOnly = analyseOnly;
            this.Token = token;
            this.Report = report;
            this.objectsTotal = Math.Max(objectsTotal, 1);
            this.progress = progress;
        }

        #endregion

        #region Properties

        /// <summary>The erase method of the run.</summary>
        public NativeMethods.ESafeEraseMethode Method { get; }

        /// <summary>True when the run lists what it would erase and erases nothing.</summary>
        public bool AnalyseOnly { get; }

        /// <summary>Set when the user stops the run.</summary>
        public CancellationToken Token { get; }

        /// <summary>The report of the run.</summary>
        public XmlReport Report { get; }

        #endregion

        #region Report and progress

        internal void BeginTask(BaseTask task)
        {
            this.currentTaskName = task.Name;
            this.span = (0, 1);
            this.current = new XmlReportTask { Id = task.Id, Name = task.Name, Status = XmlReportStatus.Success };
            this.Report.Tasks.Add(this.current);
        }

        /// <summary>
        /// Writes what became of an object into the report; a skipped object makes the task's
        /// outcome a warning and a failed one an error.
        /// </summary>
        public void Record(string path, long size, XmlObjectResult result, string message = null)
        {
            this.current.ObjectCount++;
            this.current.TotalSize += size;
            if (result == XmlObjectResult.Failed)
            {
                this.current.Status = XmlReportStatus.Error;
            }
            else if (result == XmlObjectResult.Skipped && this.current.Status == XmlReportStatus.Success)
            {
                this.current.Status = XmlReportStatus.Warning;
            }
            if (!Settings.Default.Max10000Files || this.listed < MaxListedObjects)
            {
                this.current.Objects.Add(new XmlReportObject { Path = path, Size = size, Result = result, Message = message });
                this.listed++;
            }
            if (result == XmlObjectResult.Failed || result == XmlObjectResult.Skipped)
            {
                ServiceInterface.WriteToLog(result + " " + path + ": " + message);
            }
        }

        /// <summary>
        /// Tells the run how far the current target is, <paramref name="fraction"/> from 0 to 1.
        /// </summary>
        public void ReportProgress(string currentObject, double fraction)
        {
            double done = (this.objectsDone + Math.Max(0, Math.Min(1, fraction))) / this.objectsTotal;
            this.progress?.Invoke(new TaskProgressEventArgs
            {
                TaskName = this.currentTaskName,
                CurrentObject = currentObject,
                ObjectsDone = this.objectsDone,
                ObjectsTotal = this.objectsTotal,
                Percent = (int)Math.Min(100, done * 100)
            });
        }

        internal void TargetDone(string target)
        {
            this.objectsDone++;
            this.span = (0, 1);
            this.ReportProgress(target, 0);
        }

        #endregion

        #region Shredding

        /// <summary>
        /// Shreds a file or folder target, or lists it when the run only analyses.
        /// </summary>
        public void Shred(XmlFileSystemObject target)
        {
            this.Token.ThrowIfCancellationRequested();
            if (Directory.Exists(target.ObjectPath) && !IsLink(target.ObjectPath))
            {
                this.ShredDirectory(target.ObjectPath);
            }
            else
            {
                this.ShredFile(target.ObjectPath);
            }
            this.TargetDone(target.ObjectPath);
        }

        /// <summary>
        /// Overwrites a file with every pass of the method, cuts it to nothing, renames and removes
        /// it; a link is removed without touching what it points to. Analysing only, the file is listed.
        /// </summary>
        public void ShredFile(string path)
        {
            this.Token.ThrowIfCancellationRequested();
            bool link = IsLink(path);
            if (!File.Exists(path) && !link)
            {
                this.Record(path, 0, XmlObjectResult.Skipped, Strings.ObjectNotFound);
                return;
            }
            long size = link ? 0 : new FileInfo(path).Length;
            if (this.AnalyseOnly)
            {
                this.Record(path, size, XmlObjectResult.Found);
                return;
            }
            try
            {
                if (link)
                {
                    File.Delete(path);
                    this.Record(path, 0, XmlObjectResult.Erased);
                    return;
                }
                File.SetAttributes(path, FileAttributes.Normal);
                using (FileStream stream = this.OpenExclusive(path))
                {
                    if (stream == null)
                    {
                        return;
                    }
                    long length = stream.Length;
                    int passes = Overwriter.Passes(this.Method).Count;
                    // A stop waits for the file at work, so no file is left half overwritten.
                    Overwriter.Overwrite(stream, 0, length, this.Method, CancellationToken.None, written => this.ReportProgress(path, this.span.Start + this.span.Width * (length == 0 ? 1 : (double)written / (length * passes))));
                    stream.SetLength(0);
                    stream.Flush(true);
                }
                string renamed = RenameToRandom(path);
                var stamp = new DateTime(2000, 1, 1, 0, 0, 0, DateTimeKind.Utc);
                File.SetCreationTimeUtc(renamed, stamp);
                File.SetLastWriteTimeUtc(renamed, stamp);
                File.SetLastAccessTimeUtc(renamed, stamp);
                File.Delete(renamed);
                this.Record(path, size, XmlObjectResult.Erased);
            }
            catch (OperationCanceledException)
            {
                throw;
            }
            catch (Exception ex)
            {
                this.Record(path, size, XmlObjectResult.Failed, ex.Message);
            }
        }

        /// <summary>
        /// Shreds every file below a folder, then renames and removes the folders bottom up.
        /// Analysing only, the files are listed. Each entry gets its share of the folder's progress.
        /// </summary>
        public void ShredDirectory(string path)
        {
            this.Token.ThrowIfCancellationRequested();
            List<string> entries;
            try
            {
                entries = Directory.EnumerateFileSystemEntries(path).ToList();
            }
            catch (Exception ex) when (ex is IOException || ex is UnauthorizedAccessException)
            {
                this.Record(path, 0, XmlObjectResult.Failed, ex.Message);
                return;
            }
            (double Start, double Width) share = (this.span.Start, this.span.Width / Math.Max(1, entries.Count));
            for (int i = 0; i < entries.Count; i++)
            {
                string entry = entries[i];
                this.span = (share.Start + i * share.Width, share.Width);
                if (Directory.Exists(entry) && !IsLink(entry))
                {
                    this.ShredDirectory(entry);
                }
                else
                {
                    this.ShredFile(entry);
                }
            }
            if (this.AnalyseOnly)
            {
                return;
            }
            try
            {
                if (Directory.EnumerateFileSystemEntries(path).Any())
                {
                    this.Record(path, 0, XmlObjectResult.Skipped, Strings.FolderNotEmpty);
                    return;
                }
                Directory.Delete(RenameToRandom(path));
            }
            catch (Exception ex) when (ex is IOException || ex is UnauthorizedAccessException)
            {
                this.Record(path, 0, XmlObjectResult.Failed, ex.Message);
            }
        }

        /// <summary>
        /// Opens a file for overwriting, allowing no one else in. A file in use is handled as the
        /// setting CbLockVolume says: AlwaysAsk asks the user, AlwaysIgnore skips it with a warning,
        /// AlwaysUnlock tries again a few times. Returns null when the file is skipped.
        /// </summary>
        private FileStream OpenExclusive(string path)
        {
            int attempts = 0;
            while (true)
            {
                try
                {
                    return new FileStream(path, FileMode.Open, FileAccess.ReadWrite, FileShare.None, 4096, FileOptions.WriteThrough);
                }
                catch (IOException ex) when (!(ex is FileNotFoundException) && !(ex is DirectoryNotFoundException) && !(ex is PathTooLongException))
                {
                    string policy = Settings.Default.CbLockVolume;
                    if (policy == "AlwaysIgnore")
                    {
                        this.Record(path, 0, XmlObjectResult.Skipped, Strings.ObjectInUse);
                        return null;
                    }
                    if (policy == "AlwaysUnlock")
                    {
                        if (++attempts >= UnlockAttempts)
                        {
                            this.Record(path, 0, XmlObjectResult.Failed, Strings.ObjectInUse);
                            return null;
                        }
                        Thread.Sleep(UnlockDelayMilliseconds);
                        continue;
                    }
                    string answer = MessageChannel.Ask(new MessageChannel.QuestionParameter
                    {
                        Caption = Strings.ObjectInUseCaption,
                        MessageText = string.Format(Strings.ObjectInUseQuestion, path),
                        ButtonLeftText = Strings.Retry,
                        ButtonLeftResult = "AlwaysUnlock",
                        ButtonMiddleText = Strings.Skip,
                        ButtonMiddleResult = "AlwaysIgnore",
                        ButtonRightText = Strings.Abort,
                        ButtonRightResult = "Abort",
                        MessageIcon = MessageChannel.EIcon.Warning,
                        DefaultDialogResult = "AlwaysIgnore"
                    });
                    if (answer == "Abort")
                    {
                        throw new OperationCanceledException();
                    }
                    if (answer != "AlwaysUnlock")
                    {
                        this.Record(path, 0, XmlObjectResult.Skipped, Strings.ObjectInUse);
                        return null;
                    }
                    Thread.Sleep(UnlockDelayMilliseconds);
                }
            }
        }

        private static bool IsLink(string path)
        {
            try
            {
                return (File.GetAttributes(path) & FileAttributes.ReparsePoint) != 0;
            }
            catch (Exception ex) when (ex is IOException || ex is UnauthorizedAccessException)
            {
                return false;
            }
        }

        /// <summary>
        /// Renames a file or folder to a random name of the same length in its folder, so the entry
        /// removed after it no longer carries the old name; the file system may still hold the old
        /// name elsewhere (ext4 in its journal and in a shredded folder's freed directory blocks).
        /// Returns the new path.
        /// </summary>
        private static string RenameToRandom(string path)
        {
            string folder = Path.GetDirectoryName(path.TrimEnd(Path.DirectorySeparatorChar));
            int length = Math.Max(1, Path.GetFileName(path.TrimEnd(Path.DirectorySeparatorChar)).Length);
            var random = new Random();
            string target;
            do
            {
                target = Path.Combine(folder, new string(Enumerable.Range(0, length).Select(_ => (char)('A' + random.Next(26))).ToArray()));
            }
            while (File.Exists(target) || Directory.Exists(target));
            if (Directory.Exists(path))
            {
                Directory.Move(path, target);
            }
            else
            {
                File.Move(path, target);
            }
            return target;
        }

        #endregion
    }
}
