using System.Collections.ObjectModel;

namespace FunctionNano
{
    /// <summary>
    /// The drives and regions that the drive lists show.
    /// </summary>
    public static class PartitionModel
    {
        /// <param name="searchForFreeSpace">only the regions with a file system, whose free space
        /// can be wiped; otherwise the disks with their regions</param>
        /// <param name="filterUnpartitionedArea">leave out the areas that belong to no partition</param>
        public static ObservableCollection<XmlFileSystemObject> GetPartitionCollection(bool searchForFreeSpace, bool filterUnpartitionedArea)
        {
            return new ObservableCollection<XmlFileSystemObject>(ManagedMethods.GetDrivesAndRegions(searchForFreeSpace, searchForFreeSpace, true, !filterUnpartitionedArea));
        }
    }
}
