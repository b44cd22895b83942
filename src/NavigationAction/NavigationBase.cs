using System;
using System.Collections.ObjectModel;
using FunctionCore;

namespace QUALERIO.NavigationAction
{
    /// <summary>
    /// What a page offers: its name and description, the page that shows it, the engine task
    /// behind it with the objects the user chose, and events when its work starts and stops.
    /// </summary>
    internal abstract class NavigationBase
    {
        #region Properties

        /// <summary>Name shown for the entry.</summary>
        public string Name { get; set; }

        /// <summary>What the entry does.</summary>
        public string Description { get; set; }

        /// <summary>Type of the page that shows the entry.</summary>
        public Type NavigationControlType { get; set; }

        /// <summary>The engine task that does the work.</summary>
        public BaseTask EngineTask { get; set; }

        /// <summary>The objects the user chose for the engine task.</summary>
        public Collection<XmlFileSystemObject> UserSelectedFileSystemObjects => this.EngineTask.UserSelectedFileSystemObjects;

        /// <summary>Number of objects the user chose.</summary>
        public int UserSelectedItemCount => this.UserSelectedFileSystemObjects.Count;

        #endregion

        #region Events

        /// <summary>Raised when the work starts.</summary>
        public event EventHandler Started;

        /// <summary>Raised when the work stops, possibly on a worker thread.</summary>
        public event EventHandler Stopped;

        /// <summary>Raises <see cref="Started"/>.</summary>
        public void OnStarted()
        {
            this.Started?.Invoke(this, EventArgs.Empty);
        }

        /// <summary>Raises <see cref="Stopped"/>.</summary>
        public void OnStopped()
        {
            this.Stopped?.Invoke(this, EventArgs.Empty);
        }

        #endregion

        #region Methods

        /// <summary>Forgets the objects the user chose.</summary>
        public void ClearUserSelectedItems()
        {
            this.UserSelectedFileSystemObjects.Clear();
        }

        /// <summary>Adds an object the user chose, once.</summary>
        public void AddUserSelectedFileSystemObject(XmlFileSystemObject fileSystemObject)
        {
            if (!this.UserSelectedFileSystemObjects.Contains(fileSystemObject))
            {
                this.UserSelectedFileSystemObjects.Add(fileSystemObject);
            }
        }

        #endregion
    }
}
