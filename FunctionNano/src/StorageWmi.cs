using System;
using System.Collections.Generic;
using System.Management;

namespace FunctionNano
{
    /// <summary>
    /// The disks of the Windows storage management (WMI class MSFT_Disk).
    /// </summary>
    public class Disk
    {
        public string Guid { get; private set; }
        public uint Signature { get; private set; }
        public uint Number { get; private set; }

        public static IEnumerable<Disk> GetInstances()
        {
            foreach (ManagementBaseObject disk in StorageWmi.Query("MSFT_Disk"))
                yield return new Disk { Guid = disk["Guid"] as string, Signature = Convert.ToUInt32(disk["Signature"] ?? 0u), Number = Convert.ToUInt32(disk["Number"]) };
        }
    }

    /// <summary>
    /// The partitions of the Windows storage management (WMI class MSFT_Partition).
    /// </summary>
    public class Partition
    {
        public uint DiskNumber { get; private set; }
        public ulong Offset { get; private set; }
        public uint PartitionNumber { get; private set; }

        public static IEnumerable<Partition> GetInstances()
        {
            foreach (ManagementBaseObject partition in StorageWmi.Query("MSFT_Partition"))
                yield return new Partition { DiskNumber = Convert.ToUInt32(partition["DiskNumber"]), Offset = Convert.ToUInt64(partition["Offset"]), PartitionNumber = Convert.ToUInt32(partition["PartitionNumber"]) };
        }
    }

    internal static class StorageWmi
    {
        /// <summary>
        /// All instances of the class in root\Microsoft\Windows\Storage; none where there is no WMI.
        /// </summary>
        internal static IEnumerable<ManagementBaseObject> Query(string className)
        {
            if (!OperatingSystem.IsWindows()) yield break;
            using var searcher = new ManagementObjectSearcher(@"root\Microsoft\Windows\Storage", "SELECT * FROM " + className);
            foreach (ManagementBaseObject instance in searcher.Get()) yield return instance;
        }
    }
}
