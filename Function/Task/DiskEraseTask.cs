/*
 * Overwrites whole disks, or regions of a disk given by offset and size, directly through the disk
 * device, handling the targets of a run one at a time. Execute decides for each target whether to
 * skip, list or erase it, then marks it done; Erase opens the device, checks that the region lies
 * inside it and lets Overwriter write every pass while reporting progress. A cancellation is
 * recorded as an incomplete object and rethrown, while I/O and access errors are recorded and the
 * loop goes on with the next target.
 */
using System;
using System.Collections.Generic;
using System.IO;
using FunctionCore;
using FunctionCore.Devices;
using QUALERIO.Function.Xml;

namespace QUALERIO.Function.Task
{
    /// <summary>
    /// Erases whole disks, volumes and system areas by overwriting them on the disk device.
    /// </summary>
    public class DiskEraseTask : BaseTask
    {
        #region Construction

        private DiskEraseTask()
            : base(new Guid("A7D41F63-2C58-4B9E-9E1A-6F0B35C8D214"), Strings.DiskEraseTaskName, Strings.DiskEraseTaskDescription)
        {
        }

        #endregion

        #region Properties

        /// <summary>The one instance.</summary>
        public static DiskEraseTask Instance { get; } = new DiskEraseTask();

        #endregion

        #region Run

        /// <summary>
        /// Overwrites each disk whole, and each volume or system area by its offset and size on its
        /// disk, with every pass of the method. A target that can only be erased offline is left
        /// untouched and reported so; analysing only, the targets are listed.
        /// </summary>
        protected internal override void Execute(TaskRun run, IList<XmlFileSystemObject> targets)
        {
            foreach (XmlFileSystemObject target in targets)
            {
                // Checked before each target, so a cancel between targets stops the run without
                // recording the next one.
                run.Token.ThrowIfCancellationRequested();
                // A disk is labelled by its path alone; any other target by name and region, e.g.
                // name Data, path P and offset 1048576 give "Data (P @1048576)", with a non-empty
                // mnemonic name used in place of the plain name.
                string label = target.ObjectType == XmlFileSystemObjectType.Disk ? target.ObjectPath
                    : string.Format("{0} ({1} @{2})", string.IsNullOrEmpty(target.ObjectMnemonicName) ? target.ObjectName : target.ObjectMnemonicName, target.ObjectPath, target.Offset);
                // Tested before AnalyseOnly, so offline-only targets are reported as skipped in an
                // analysis too.
                if (target.IsOnlyDestructableOffline)
                {
                    run.Record(label, target.Size, XmlObjectResult.Skipped, Strings.OfflineEraseRequired);
                }
                else if (run.AnalyseOnly)
                {
                    run.Record(label, target.Size, XmlObjectResult.Found);
                }
                else
                {
                    this.Erase(run, target, label);
                }
                // Reached after each of the three outcomes, but not when Erase rethrows a
                // cancellation.
                run.TargetDone(label);
            }
        }

        private void Erase(TaskRun run, XmlFileSystemObject target, string label)
        {
            // Declared outside the try so the finally can tell whether the device was opened.
            Stream disk = null;
            try
            {
                using (disk = DiskDevice.Open(target.ObjectPath))
                {
                    if (disk == null)
                    {
                        ServiceInterface.WriteToDiskImageBaseLog("Cannot open " + target.ObjectPath);
                        run.Record(label, target.Size, XmlObjectResult.Failed, Strings.DiskNotAccessible);
                        return;
                    }
                    ServiceInterface.WriteToDiskImageBaseLog(string.Format("Opened {0} ({1} bytes)", target.ObjectPath, disk.Length));
                    bool whole = target.ObjectType == XmlFileSystemObjectType.Disk;
                    long offset = whole ? 0 : target.Offset;
                    // A disk is written from offset 0 over the full device length; a region uses
                    // the target's own offset and size.
                    long length = whole ? disk.Length : target.Size;
                    // Example: a 1000-byte device with offset 900 and size 200 ends at 1100, past
                    // the device, so the target fails without any write; a zero or negative size
                    // fails too.
                    if (offset < 0 || length <= 0 || offset + length > disk.Length)
                    {
                        run.Record(label, target.Size, XmlObjectResult.Failed, Strings.RegionOutsideDisk);
                        return;
                    }
                    int passes = Overwriter.Passes(run.Method).Count;
                    ServiceInterface.WriteToDiskImageBaseLog(string.Format("Writing {0} bytes at {1} of {2}: {3}, {4} passes", length, offset, target.ObjectPath, run.Method, passes));
                    // Progress divides written by length times passes: with length 1000 and 3
                    // passes, 1500 bytes written gives 0.5.
                    Overwriter.Overwrite(disk, offset, length, run.Method, run.Token, written => run.ReportProgress(label, (double)written / (length * passes)));
                    run.Record(label, length, XmlObjectResult.Erased);
                }
            }
            catch (OperationCanceledException)
            {
                // Recorded before rethrowing so the report shows the interrupted target.
                run.Record(label, target.Size, XmlObjectResult.Failed, Strings.ObjectNotCompleted);
                throw;
            }
            catch (Exception ex) when (ex is IOException || ex is UnauthorizedAccessException)
            {
                ServiceInterface.WriteToDiskImageBaseLog(string.Format("Failed on {0}: {1}", target.ObjectPath, ex.Message));
                // Not rethrown: the target is marked failed and Execute goes on with the next one.
                run.Record(label, target.Size, XmlObjectResult.Failed, ex.Message);
            }
            finally
            {
                if (disk != null)
                {
                    // Runs after the using block has disposed the stream; nothing is logged when
                    // Open returned null or threw.
                    ServiceInterface.WriteToDiskImageBaseLog("Closed " + target.ObjectPath);
                }
            }
        }

        #endregion
    }
}
