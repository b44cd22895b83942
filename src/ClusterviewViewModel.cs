/*
 * Holds a grid of Cluster objects in a DataTable and exposes it to WPF through a
 * BindingListCollectionView. fillDataView rebuilds the table and view from an array, and
 * modifyCluster edits one stored Cluster in place. Both work under one static lock that is also
 * registered with WPF, and after either change a view refresh is queued on the application
 * dispatcher.
 */
using System;
using System.ComponentModel;
using System.Data;
using System.Windows;
using System.Windows.Data;
using System.Windows.Threading;

namespace QUALERIO
{
    internal class ClusterviewViewModel : INotifyPropertyChanged
    {
        /// <summary>
        /// Replaced as a whole by each fillDataView call, and the view wraps its DefaultView.
        /// </summary>
        private DataTable myDataTable;

        public ClusterviewViewModel()
        {
            myDataTable = new DataTable();
            DataView = new BindingListCollectionView(myDataTable.DefaultView);
            // Registering the lock lets WPF read the view while other threads hold the same lock
            // to change it.
            BindingOperations.EnableCollectionSynchronization(DataView, _syncLock);
        }

        /// <summary>
        /// Static, so every instance of this view model shares one lock.
        /// </summary>
        private static object _syncLock = new object();

        public BindingListCollectionView DataView{ get; set; }

        public void fillDataView(Cluster[,] cells)
        {
            lock (_syncLock)
            {
                // The array's first index becomes the table row and its second index becomes the
                // column. For example, a [3,5] array gives columns "0" to "4" and 3 rows.
                myDataTable = new DataTable();
                var rowCount = cells.GetLength(0);
                var columnCount = cells.GetLength(1);

                for (int i = 0; i < columnCount; i++)
                {
                    myDataTable.Columns.Add(new DataColumn(i.ToString(), typeof(Cluster)));
                }

                for (int i = 0; i < rowCount; i++)
                {
                    var row = myDataTable.NewRow();
                    for (int j = 0; j < columnCount; j++)
                    {
                        row[j] = (cells[i,j]);
                    }
                    myDataTable.Rows.Add(row);
                }
                // The old view still wraps the old table, so a new view is built; bindings only
                // pick it up after the PropertyChanged below.
                DataView = new BindingListCollectionView(myDataTable.DefaultView);
                BindingOperations.EnableCollectionSynchronization(DataView, _syncLock);
            }
            OnPropertyChanged(nameof(DataView));


            Application.Current.Dispatcher.BeginInvoke(DispatcherPriority.Background,
     new Action(() =>
     {
         DataView.Refresh();
     }));

        }

        public void modifyCluster(int x, int y, Cluster cluster)
        {
            try
            {
                lock (_syncLock)
                {
                    // y picks the row in view order and x picks the column, so (2,1) reads column
                    // "2" of the second row. Cluster is a class, so the object read from ItemArray
                    // is the one the table holds, and setting its properties needs no row write.
                    var storedCluster = (Cluster)(((DataRowView)DataView.GetItemAt(y)).Row.ItemArray[x]);
                    storedCluster.AllFilled  =  cluster.AllFilled  ;
                    storedCluster.Deleted = cluster.Deleted;
                    storedCluster.ToBeDeleted  =  cluster.ToBeDeleted  ;
                    storedCluster.Name = cluster.Name;
                }
                // Not reached if the lookup throws, for example on an index outside the grid. The
                // catch below discards that exception, and nothing is changed.
                Application.Current.Dispatcher.BeginInvoke(DispatcherPriority.Background,
     new Action(() =>
     {
         DataView.Refresh();
     }));
            }
            catch
            {

            }
        }

        public event PropertyChangedEventHandler PropertyChanged;

        private void OnPropertyChanged([System.Runtime.CompilerServices.CallerMemberName] string propertyName = null)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
    }

    public class Cluster
    {
        public bool AllFilled { get; set; }
        public bool ToBeDeleted { get; set; }
        public bool Deleted { get; set; }

        public string Name { get; set; }
    }

}
