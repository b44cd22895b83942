using System;
using System.IO;
using System.Reflection;
using QUALERIO.Function;
using QUALERIO.Function.Task;

namespace FunctionCore
{
    /// <summary>
    /// What the program does at start: the licence state and its arguments.
    /// </summary>
    public static class ProgramInitAndShutdown
    {
        #region Methods

        /// <summary>
        /// Sets <see cref="Constants.RegistrationData"/> from the licence check of the program.
        /// </summary>
        public static void CheckRegistration()
        {
            string product = Assembly.GetEntryAssembly()?.GetCustomAttribute<AssemblyTitleAttribute>()?.Title ?? "QUALERIO";
            Constants.RegistrationData = ManagedMethods.CheckForRegistration(true, false, product);
        }

        /// <summary>
        /// Fills <see cref="Constants.CommandLineArgs"/> from the program's arguments: <c>/silent</c>
        /// (or <c>-silent</c>) opens the method page at once to run the queue; every argument naming an existing file
        /// or folder is a target handed over by the file shredder, put on <see cref="DeleteFilesFoldersTask"/> and,
        /// with <c>/silent</c>, queued for shredding (without it the file page lists it). Other arguments are ignored.
        /// </summary>
        public static void ReadArguments(string[] args)
        {
            var arguments = new CommandLineArguments();
            foreach (string arg in args ?? new string[0])
            {
                if (string.Equals(arg, "/silent", StringComparison.OrdinalIgnoreCase) || string.Equals(arg, "-silent", StringComparison.OrdinalIgnoreCase))
                {
                    arguments.StartInSilentMode = true;
                }
                else if (!string.IsNullOrWhiteSpace(arg) && (File.Exists(arg) || Directory.Exists(arg)))
                {
                    XmlFileSystemObject target = XmlFileSystemObject.FromPath(Path.GetFullPath(arg));
                    var task = DeleteFilesFoldersTask.Instance;
                    if (!task.UserSelectedFileSystemObjects.Contains(target))
                    {
                        task.UserSelectedFileSystemObjects.Add(target);
                    }
                    arguments.StartedFromFileShredder = true;
                }
                else
                {
                    ServiceInterface.WriteToLog("Argument ignored: " + arg);
                }
            }
            if (arguments.StartedFromFileShredder && arguments.StartInSilentMode)
            {
                TasksToExecute.Add(DeleteFilesFoldersTask.Instance);
            }
            Constants.CommandLineArgs = arguments;
        }

        #endregion
    }
}
