using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Xml.Linq;
using QUALERIO.Function;
using QUALERIO.Function.Properties;
using QUALERIO.Function.Task;

namespace FunctionCore
{
    /// <summary>
    /// Delete lists: files naming the erase method, whether to save a report, and the tasks with
    /// their targets, which the preinstallation environment runs.
    /// </summary>
    public static class ActionSerializable
    {
        #region Fields

        private static readonly Dictionary<string, Func<BaseTask>> NamedTasks = new Dictionary<string, Func<BaseTask>>(StringComparer.OrdinalIgnoreCase)
        {
            { nameof(DeleteFilesFoldersTask), () => DeleteFilesFoldersTask.Instance },
            { nameof(DiskEraseTask), () => DiskEraseTask.Instance },
            { nameof(FreeSpaceWipingTask), () => FreeSpaceWipingTask.Instance }
        };

        #endregion

        #region Properties

        /// <summary>True when the last loaded delete list asks for a report.</summary>
        public static bool SaveReport { get; private set; }

        #endregion

        #region Methods

        /// <summary>
        /// Loads the delete list at <paramref name="path"/>: queues its tasks with their targets
        /// (replacing the targets chosen before), sets its method as the standard method and
        /// <see cref="SaveReport"/>, which also sets whether the run saves its report. A list that cannot be read or has a wrong entry queues nothing
        /// and gives false.
        /// </summary>
        public static bool LoadDeleteListFromFile(string path)
        {
            var entries = new List<KeyValuePair<BaseTask, List<XmlFileSystemObject>>>();
            NativeMethods.ESafeEraseMethode method;
            bool saveReport;
            try
            {
                XElement root = XDocument.Load(path).Root;
                if (root.Name != "DeleteList"
                    || !Enum.TryParse((string)root.Attribute("Method"), out method) || !Enum.IsDefined(typeof(NativeMethods.ESafeEraseMethode), method)
                    || !bool.TryParse((string)root.Attribute("SaveReport"), out saveReport))
                {
                    return Damaged(path, "root");
                }
                foreach (XElement element in root.Elements())
                {
                    BaseTask task = element.Name == "Task" ? ResolveTask((string)element.Attribute("Name")) : null;
                    if (task == null)
                    {
                        return Damaged(path, element.ToString());
                    }
                    var targets = new List<XmlFileSystemObject>();
                    foreach (XElement item in element.Elements())
                    {
                        XmlFileSystemObject target = item.Name == "Target" ? ReadTarget(item) : null;
                        if (target == null)
                        {
                            return Damaged(path, item.ToString());
                        }
                        targets.Add(target);
                    }
                    entries.Add(new KeyValuePair<BaseTask, List<XmlFileSystemObject>>(task, targets));
                }
            }
            catch (Exception ex)
            {
                Helper.LogException(ex);
                return false;
            }
            if (entries.Count == 0)
            {
                return Damaged(path, "no task");
            }
            foreach (BaseTask task in entries.Select(e => e.Key).Distinct())
            {
                task.UserSelectedFileSystemObjects.Clear();
            }
            foreach (var entry in entries)
            {
                foreach (XmlFileSystemObject target in entry.Value.Where(t => !entry.Key.UserSelectedFileSystemObjects.Contains(t)))
                {
                    entry.Key.UserSelectedFileSystemObjects.Add(target);
                }
                TasksToExecute.Add(entry.Key);
            }
            Settings.Default.StandardMethod = method.ToString();
            SaveReport = saveReport;
            Settings.Default.AutomaticSaveReports = saveReport;
            ServiceInterface.WriteToLog("Delete list loaded: " + path);
            return true;
        }

        /// <summary>
        /// The task a list entry names: a task by its class name, or a child task of the browser or
        /// Windows and program data tasks by its id. Only the named task is touched.
        /// </summary>
        private static BaseTask ResolveTask(string name)
        {
            if (name == null)
            {
                return null;
            }
            if (NamedTasks.TryGetValue(name, out Func<BaseTask> task))
            {
                return task();
            }
            if (!Guid.TryParse(name, out Guid id))
            {
                return null;
            }
            return DeleteInternetFilesTask.Instance.ChildTasks.FirstOrDefault(t => t.Id == id)
                ?? DeleteWindowsAndAppFilesTask.Instance.ChildTasks.FirstOrDefault(t => t.Id == id);
        }

        /// <summary>
        /// The object a Target element describes: each attribute sets the property of that name.
        /// Null when an attribute names no property or holds no valid value.
        /// </summary>
        private static XmlFileSystemObject ReadTarget(XElement element)
        {
            var target = new XmlFileSystemObject();
            foreach (XAttribute attribute in element.Attributes())
            {
                PropertyDescriptor property = TypeDescriptor.GetProperties(target)[attribute.Name.LocalName];
                if (property == null || property.IsReadOnly)
                {
                    return null;
                }
                object value = property.Converter.ConvertFromInvariantString(attribute.Value);
                if (value is Enum && !Enum.IsDefined(property.PropertyType, value))
                {
                    return null;
                }
                property.SetValue(target, value);
            }
            return string.IsNullOrEmpty(target.ObjectPath) && string.IsNullOrEmpty(target.ObjectMnemonicName) ? null : target;
        }

        private static bool Damaged(string path, string what)
        {
            ServiceInterface.WriteToLog("Delete list " + path + " damaged at: " + what);
            return false;
        }

        #endregion
    }
}
