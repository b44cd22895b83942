using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using System.Linq;
using QUALERIO.Function;

namespace FunctionCore
{
    /// <summary>
    /// A job of the engine: what it erases (targets it finds itself and those the user chose) and
    /// how it erases them when the queue runs.
    /// </summary>
    public abstract class BaseTask
    {
        #region Construction

        /// <summary>
        /// Creates a task with its fixed id, name and description.
        /// </summary>
        protected BaseTask(Guid id, string name, string description)
        {
            this.Id = id;
            this.Name = name;
            this.Description = description;
        }

        #endregion

        #region Properties

        /// <summary>Fixed id of the task.</summary>
        public Guid Id { get; }

        /// <summary>Name shown for the task.</summary>
        public string Name { get; protected set; }

        /// <summary>What the task does.</summary>
        public string Description { get; protected set; }

        /// <summary>The program whose data the task deletes; empty for the system's own data.</summary>
        public string ProgramName { get; protected set; } = string.Empty;

        /// <summary>Version of that program as it shows it.</summary>
        public string DisplayProgramVersion { get; protected set; } = string.Empty;

        /// <summary>True when that program is installed.</summary>
        public bool ProgramIsInstalled { get; protected set; } = true;

        /// <summary>True when the installed version's data layout is known to the task.</summary>
        public bool InstalledProgramMajorVersionIsSupported { get; protected set; } = true;

        /// <summary>Processes of that program which hold its data open; null when there are none.</summary>
        public string[] ProcessNames { get; protected set; }

        /// <summary>The task this one belongs to, or null.</summary>
        public BaseTask Parent { get; protected set; }

        /// <summary>The tasks belonging to this one.</summary>
        public Collection<BaseTask> ChildTasks { get; } = new Collection<BaseTask>();

        /// <summary>The objects the user chose for this task.</summary>
        public Collection<XmlFileSystemObject> UserSelectedFileSystemObjects { get; } = new Collection<XmlFileSystemObject>();

        /// <summary>
        /// The objects the task finds on this machine followed by those the user chose, each once.
        /// </summary>
        public Collection<XmlFileSystemObject> PredefinedAndUserTargetObjects
        {
            get
            {
                var targets = new Collection<XmlFileSystemObject>();
                foreach (XmlFileSystemObject target in this.FindTargets().Concat(this.UserSelectedFileSystemObjects))
                {
                    if (!targets.Contains(target))
                    {
                        targets.Add(target);
                    }
                }
                return targets;
            }
        }

        /// <summary>
        /// True when every target lies on one volume.
        /// </summary>
        public bool AllDeletableObjectsContainedOnSameDisk
        {
            get
            {
                string[] roots = DriveInfo.GetDrives().Select(d => d.Name).OrderByDescending(n => n.Length).ToArray();
                return this.PredefinedAndUserTargetObjects
                    .Select(o => roots.FirstOrDefault(r => IsBelow(o.ObjectPath, r)))
                    .Distinct(StringComparer.OrdinalIgnoreCase)
                    .Count() <= 1;
            }
        }

        #endregion

        #region Methods

        /// <summary>
        /// True when the user chose an object of that kind on a disk of that type.
        /// </summary>
        public bool ContainsUserSelectedObjectOfType(XmlFileSystemObjectType objectType, XmlDiskType diskType)
        {
            return this.UserSelectedFileSystemObjects.Any(o => o.ObjectType == objectType && o.DiskType == diskType);
        }

        /// <summary>
        /// The objects the task finds by itself; none unless a task looks for its own data.
        /// </summary>
        protected virtual IEnumerable<XmlFileSystemObject> FindTargets()
        {
            return Enumerable.Empty<XmlFileSystemObject>();
        }

        /// <summary>
        /// Erases the targets (or, analysing only, lists them) within a run of the queue. Files and
        /// folders are shredded with the run's method.
        /// </summary>
        protected internal virtual void Execute(TaskRun run, IList<XmlFileSystemObject> targets)
        {
            foreach (XmlFileSystemObject target in targets)
            {
                run.Shred(target);
            }
        }

        /// <summary>
        /// True when <paramref name="path"/> lies at or below the folder <paramref name="root"/>.
        /// </summary>
        internal static bool IsBelow(string path, string root)
        {
            if (string.IsNullOrEmpty(path) || string.IsNullOrEmpty(root))
            {
                return false;
            }
            var comparison = Environment.OSVersion.Platform == PlatformID.Win32NT ? StringComparison.OrdinalIgnoreCase : StringComparison.Ordinal;
            string folder = root.EndsWith(Path.DirectorySeparatorChar.ToString(), StringComparison.Ordinal) ? root : root + Path.DirectorySeparatorChar;
            return path.StartsWith(folder, comparison) || string.Equals(path, root.TrimEnd(Path.DirectorySeparatorChar), comparison);
        }

        /// <inheritdoc />
        public override string ToString()
        {
            return this.Name;
        }

        #endregion
    }
}
