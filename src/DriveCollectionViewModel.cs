/*
 * Turns a flat list of enumerated objects into a two-level tree of disks and their partitions for
 * WPF binding. UpdateViewModel hands the list to CreateCollections, which empties Disks and
 * rebuilds it. Changes to the collection are made under a static lock, so they can happen off the
 * UI thread. Disk and Partition carry the source item, a warning flag and notifying flags for
 * expanded, selected and shown state, and the two commands flip a disk's collapsed or selected
 * state.
 */
using FunctionCore;
using System;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Windows;
using System.Windows.Data;
using System.Windows.Input;

namespace QUALERIO
{
    internal class DriveCollectionViewModel : INotifyPropertyChanged
    {
        /// <summary>
        /// Shared by all instances and by Disk.AddData, and registered with WPF for Disks.
        /// </summary>
        private static object _syncLock = new object();
        public ObservableCollection<Disk> Disks { get; set; }
        public ICommand ToggleDisk { get; set; }
        public ICommand SelectDisk { get; set; }
        public event PropertyChangedEventHandler PropertyChanged;

        public DriveCollectionViewModel()
        {
            Disks = new ObservableCollection<Disk>();
            // Each command flips the flag on the disk passed as its parameter, and the setter then
            // raises PropertyChanged.
            ToggleDisk = new RelayCommand<Disk>(disk => disk.IsCollapsed = !disk.IsCollapsed);
            SelectDisk = new RelayCommand<Disk>(disk => disk.IsSelected = !disk.IsSelected);
            BindingOperations.EnableCollectionSynchronization(Disks, _syncLock);
        }

        /// <summary>
        /// Updates the treeview data with a collection of objects the were emitted by the QUALERIO
        /// </summary>
        /// <param name="items">Collection of items returned by device enumeration</param>
        public void UpdateViewModel(ObservableCollection<XmlFileSystemObject> items)
        {
            CreateCollections(items);
        }
        /// <summary>
        /// Parses the input list and filters partitions from the device list
        /// </summary>
        /// <param name="items"></param>
        private void CreateCollections(ObservableCollection<XmlFileSystemObject> items)
        {
            // A new enumeration replaces the disks listed before.
            lock (_syncLock)
            {
                Disks.Clear();
            }
            foreach (XmlFileSystemObject item in items)
            {
                // Only disk objects are kept here, leaving out the entry named X:\(Boot) and any
                // entry whose name contains the RamDisk text. Volumes are picked up by the inner
                // loop.
                if (!(item.ObjectName == "X:\\(Boot)") && !(item.ObjectName.Contains("Microsoft Corporation RamDisk")) && (item.ObjectType == XmlFileSystemObjectType.Disk))
                {
                    Disk disk = new Disk(item, new ObservableCollection<Partition>(), false);
                    // The whole list is scanned again for each disk, so n items lead to n × n
                    // checks. Volumes are matched to the disk by DiskId.
                    foreach (XmlFileSystemObject xmlFileSystemObjectPart in items)
                    {
                        bool warningsource = false;
                        if ((xmlFileSystemObjectPart.ObjectType == XmlFileSystemObjectType.Volume) && (
                            xmlFileSystemObjectPart.DiskId == item.DiskId))
                        {
                            // A volume gets the warning flag only when it has a comment other than
                            // Strings.SolidEraseSupported. With no comment, or with exactly that
                            // text, the flag stays false.
                            if (xmlFileSystemObjectPart.CommentText != null)
                            {
                                if (xmlFileSystemObjectPart.CommentText != Strings.SolidEraseSupported)
                                {
                                    warningsource = true;
                                }
                                if (xmlFileSystemObjectPart.CommentText == Strings.SolidEraseSupported)
                                {
                                    warningsource = false;
                                }
                            }
                            // The disk is not in Disks yet, so its partitions are all added before
                            // bindings can see it.
                            disk.AddData(new Partition
                                           {
                                               Item = xmlFileSystemObjectPart,
                                               WarningImage = warningsource
                                           });
                        }
                    }
                    // Disk does not override Equals, so this compares references; the list was
                    // cleared above, so each disk of this enumeration is listed once.
                    if (!Disks.Contains(disk))
                    {
                        lock (_syncLock)
                        {
                            Disks.Add(disk);
                        }
                    }
                }
            }
        }

        public class Disk : INotifyPropertyChanged
        {
            private bool _isCollapsed;
            private bool _isSelected;
            /// <summary>
            /// The partitions collection passed in is stored as is, so AddData adds to that same
            /// object.
            /// </summary>
            public Disk(XmlFileSystemObject item, ObservableCollection<Partition> partitions, bool warningsource)
            {
                Partitions = partitions;
                Item = item;
                WarningImage = warningsource;
                IsCollapsed = false;
                IsSelected = false;
            }
            public XmlFileSystemObject Item { get; set; }
            public System.Windows.Media.Imaging.BitmapSource ImageSource { get; set; }
            public bool WarningImage { get; set; }
            // A collection of partions
            public ObservableCollection<Partition> Partitions { get; set; }
            /// <summary>
            /// Set only by AddData, to the partition count after the add. It raises no change
            /// notification.
            /// </summary>
            public int Count { get; private set; }

            public bool IsCollapsed
            {
                get { return _isCollapsed; }
                // Raises PropertyChanged on every set, even when the value is unchanged.
                set { _isCollapsed = value; OnPropertyChanged("IsCollapsed"); }
            }

            public bool IsSelected
            {
                get { return _isSelected; }
                set { _isSelected = value; OnPropertyChanged("IsSelected"); }
            }

            public event PropertyChangedEventHandler PropertyChanged;

            public void AddData(Partition item)
            {
                lock (_syncLock)
                {
                    // Partition does not override Equals, so this compares references and each new
                    // Partition object is added.
                    if (!Partitions.Contains(item))
                    {
                        Partitions.Add(item);
                    }
                }
                Count = Partitions.Count;
            }

            protected virtual void OnPropertyChanged(string propertyName)
            {
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
            }
        }

        public class Partition : INotifyPropertyChanged
        {
            private string _searchStr;
            /// <summary>
            /// Partitions start out shown.
            /// </summary>
            private bool _isShown = true;

            public Partition()
            {

            }

            public XmlFileSystemObject Item { get; set; }
            public System.Windows.Media.Imaging.BitmapSource ImageSource { get; set; }
            public bool WarningImage { get; set; }

            public bool IsShown
            {
                get { return _isShown; }
                set { _isShown = value; OnPropertyChanged("IsShown"); }
            }

            public event PropertyChangedEventHandler PropertyChanged;

            protected virtual void OnPropertyChanged(string propertyName)
            {
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
            }
        }
    }
}
