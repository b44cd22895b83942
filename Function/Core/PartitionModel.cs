// SKELETON (part E replaces this file)
using System;
using System.Collections.ObjectModel;

namespace FunctionCore
{
    public static class PartitionModel
    {
        public static ObservableCollection<XmlFileSystemObject> partitionCollection(bool volumesOnly, bool hideUnpartitionedAreas, bool forceReRead, bool includeRemovable) { throw new NotImplementedException(); }
    }
}
