// Stand-in for the native erase engine "FunctionNative": its drive enumeration.
//
// The real engine lists the machine's disks and partitions. The stand-in never opens a real disk
// or partition: its disks and regions come from a device table, a small JSON file whose path is
// in the environment variable SAFEERASE_DEVICE_TABLE. Not set (or unreadable): no disks at all.
// The table is read on first use and again by RefreshDrivesIntern / InitEalIntern.
//
// Schema (property names are matched case-insensitively; comments and trailing commas allowed):
// {
//   "disks": [                                   // disk id = index in this array
//     {
//       "vendor": "ACME", "product": "Disk 1", "revision": "1.0", "serial": "SN123",
//       "image": "disk0.img",                    // image file standing for the raw device;
//                                                //   disk size = its length
//       "busType": 5,                            // FunctionNano XmlBusType index: 0 Usb, 1 Sd,
//                                                //   2 Mmc, 3 FileBackedVirtual, 4 Legacy, 5 Unknown
//       "diskType": 0,                           // XmlDiskType index: 0 HDD, 1 FLOPPY, 2 SSD, 3 Unknown
//       "bytesPerSector": 512,
//       "isSystemDisk": false,
//       "regions": [                             // region index = position in this array
//         {
//           "number": 0,                         // region number the erase calls take
//                                                //   (default: the index; best keep them equal)
//           "letter": "E",                       // drive letter; mnemonic "E:\" ("" when none)
//           "volumeName": "DATA", "fileSystem": "NTFS",
//           "offset": 1048576, "length": 2097152, // byte range of the region in the image
//           "folder": "e_drive",                 // folder standing for its mounted file system
//           "isSystem": false, "isBoot": false, "isPageFile": false,
//           "inUse": false,                      // true: erasing it asks eSafeErasePromptLockVolume
//           "unpartitioned": false               // optional: unpartitioned space (free = length)
//         }
//       ]
//     }
//   ]
// }
// Relative "image" and "folder" paths resolve against the table file's folder. Defaults:
// busType 5, diskType 3, bytesPerSector 512, everything else empty/0/false.
// An image must be a regular file: paths under /dev, /proc, /sys or Windows device paths
// (\\.\, \\?\) are refused, and nothing is ever written beyond an image's current length.

using System;
using System.Collections.Generic;
using System.IO;
using System.Runtime.InteropServices;
using System.Text.Json;
using System.Text.Json.Serialization;

namespace FunctionNative
{
    /// <summary>One disk of the device table (JSON shape; paths resolved after loading).</summary>
    internal sealed class DiskEntry
    {
        public string Vendor { get; set; }
        public string Product { get; set; }
        public string Revision { get; set; }
        public string Serial { get; set; }
        public string Image { get; set; }
        public int BusType { get; set; } = 5;
        public int DiskType { get; set; } = 3;
        public uint BytesPerSector { get; set; } = 512;
        public bool IsSystemDisk { get; set; }
        public List<RegionEntry> Regions { get; set; }

        /// <summary>XmlDiskType SSD.</summary>
        internal bool IsSsd { get { return DiskType == 2; } }

        /// <summary>Current length of the image file (0 when missing).</summary>
        internal long ImageLength
        {
            get
            {
                try
                {
                    var info = new FileInfo(Image ?? string.Empty);
                    return info.Exists ? info.Length : 0;
                }
                catch
                {
                    return 0;
                }
            }
        }
    }

    /// <summary>One region of a disk of the device table.</summary>
    internal sealed class RegionEntry
    {
        [JsonPropertyName("number")]
        public int? NumberInTable { get; set; }
        public string Letter { get; set; }
        public string VolumeName { get; set; }
        public string FileSystem { get; set; }
        public long Offset { get; set; }
        public long Length { get; set; }
        public string Folder { get; set; }
        public bool IsSystem { get; set; }
        public bool IsBoot { get; set; }
        public bool IsPageFile { get; set; }
        public bool InUse { get; set; }
        public bool Unpartitioned { get; set; }

        /// <summary>The region number (the table's "number", else its index).</summary>
        internal int Number { get; set; }

        /// <summary>"E:\" for letter E, "" without a letter.</summary>
        internal string Mnemonic
        {
            get { return string.IsNullOrWhiteSpace(Letter) ? string.Empty : Letter.Trim().Substring(0, 1).ToUpperInvariant() + ":\\"; }
        }

        /// <summary>FAT-like file systems have FAT directory entries, the others MFT-like records.</summary>
        internal bool IsFat
        {
            get
            {
                string fs = (FileSystem ?? string.Empty).Trim();
                return fs.StartsWith("FAT", StringComparison.OrdinalIgnoreCase) || fs.Equals("exFAT", StringComparison.OrdinalIgnoreCase);
            }
        }
    }

    /// <summary>The JSON file's root.</summary>
    internal sealed class DeviceTableFile
    {
        public List<DiskEntry> Disks { get; set; }
    }

    /// <summary>Reads the device table and answers the drive enumeration calls.</summary>
    internal static class DeviceTable
    {
        internal const string EnvironmentVariable = "SAFEERASE_DEVICE_TABLE";

        /// <summary>The stand-in's cluster size (cluster counts, start cluster, cluster tips).</summary>
        internal const int ClusterSize = 4096;

        internal const int ShortText = 128;
        internal const int MnemonicText = 8;
        internal const int FileSystemText = 32;

        private static readonly object Gate = new object();
        private static List<DiskEntry> _disks;

        [ThreadStatic]
        private static IntPtr _driveBuffer;

        [ThreadStatic]
        private static IntPtr _regionBuffer;

        /// <summary>The disks (read on first use).</summary>
        internal static IReadOnlyList<DiskEntry> Disks
        {
            get
            {
                lock (Gate)
                {
                    if (_disks == null) _disks = Load();
                    return _disks;
                }
            }
        }

        /// <summary>Reads the table again.</summary>
        internal static void Refresh()
        {
            List<DiskEntry> disks = Load();
            lock (Gate)
            {
                _disks = disks;
            }
        }

        internal static DiskEntry Disk(uint diskId)
        {
            IReadOnlyList<DiskEntry> disks = Disks;
            return diskId < disks.Count ? disks[(int)diskId] : null;
        }

        internal static RegionEntry RegionByNumber(DiskEntry disk, uint regionNumber)
        {
            if (disk == null) return null;
            foreach (RegionEntry region in disk.Regions)
                if (region.Number >= 0 && (uint)region.Number == regionNumber) return region;
            return null;
        }

        /// <summary>The recycle-bin folders of the user: &lt;region folder&gt;/$Recycle.Bin/&lt;sid&gt; that exist, with their disk.</summary>
        internal static List<KeyValuePair<string, DiskEntry>> RecycleBinFolders(string userSid)
        {
            var result = new List<KeyValuePair<string, DiskEntry>>();
            // A SID is one folder name: nothing that could lead out of the region's folder.
            if (string.IsNullOrWhiteSpace(userSid) || userSid.IndexOfAny(new[] { '/', '\\', ':' }) >= 0 || userSid == "." || userSid == "..") return result;
            foreach (DiskEntry disk in Disks)
            {
                foreach (RegionEntry region in disk.Regions)
                {
                    if (string.IsNullOrEmpty(region.Folder)) continue;
                    string bin = Path.Combine(region.Folder, "$Recycle.Bin", userSid);
                    if (Directory.Exists(bin)) result.Add(new KeyValuePair<string, DiskEntry>(bin, disk));
                }
            }
            return result;
        }

        /// <summary>Free bytes of the region: its length less the bytes of the files in its folder.</summary>
        internal static long FreeBytes(RegionEntry region)
        {
            if (region.Unpartitioned) return region.Length;
            if (string.IsNullOrEmpty(region.Folder) || !Directory.Exists(region.Folder)) return 0;
            return Math.Max(0, region.Length - FileWalker.BytesBelow(region.Folder));
        }

        /// <summary>
        /// Whether an image path may be opened: a regular file, not a device. error gets the
        /// Win32 code when not (2 missing, 5 refused device path).
        /// </summary>
        internal static bool IsSafeImage(string path, out uint error)
        {
            error = Win32Error.Success;
            if (string.IsNullOrWhiteSpace(path))
            {
                error = Win32Error.FileNotFound;
                return false;
            }
            string full = Path.GetFullPath(path);
            try
            {
                FileSystemInfo target = new FileInfo(full).ResolveLinkTarget(true);
                if (target != null) full = target.FullName;
            }
            catch
            {
                // not a link, or unreadable: judged by its own path
            }
            string[] refused = OperatingSystem.IsWindows()
                ? new[] { @"\\.\", @"\\?\", "//./", "//?/" }
                : new[] { "/dev/", "/proc/", "/sys/" };
            foreach (string prefix in refused)
            {
                if (full.StartsWith(prefix, StringComparison.OrdinalIgnoreCase))
                {
                    error = Win32Error.AccessDenied;
                    return false;
                }
            }
            if (!File.Exists(full))
            {
                error = Win32Error.FileNotFound;
                return false;
            }
            return true;
        }

        /// <summary>GetDrivePropertyIntern: ptr always gets the engine's buffer (an empty struct for an unknown disk).</summary>
        internal static bool GetDriveProperty(uint diskId, ref IntPtr ptr)
        {
            DiskEntry disk = Disk(diskId);
            var property = new NativeMethods.DRIVE_PROPERTY
            {
                szVendor = string.Empty,
                szProduct = string.Empty,
                szRevision = string.Empty,
                szSerialNumber = string.Empty
            };
            if (disk != null)
            {
                property.dwDiskId = diskId;
                property.llSize = disk.ImageLength;
                property.dwBytesPerSector = disk.BytesPerSector;
                property.szVendor = Fit(disk.Vendor, ShortText);
                property.szProduct = Fit(disk.Product, ShortText);
                property.szRevision = Fit(disk.Revision, ShortText);
                property.szSerialNumber = Fit(disk.Serial, ShortText);
                property.iBusType = disk.BusType;
                property.iDiskType = disk.DiskType;
                property.bIsSystemDisk = disk.IsSystemDisk;
                property.dwRegionCount = (uint)disk.Regions.Count;
            }
            ptr = Hand(ref _driveBuffer, property);
            return disk != null;
        }

        /// <summary>GetRegionPropertyIntern: by index in the disk's region list; ptr as in GetDriveProperty.</summary>
        internal static bool GetRegionProperty(uint diskId, uint regionIndex, ref IntPtr ptr)
        {
            DiskEntry disk = Disk(diskId);
            RegionEntry region = disk != null && regionIndex < disk.Regions.Count ? disk.Regions[(int)regionIndex] : null;
            var property = new NativeMethods.REGION_PROPERTY
            {
                szMnemonic = string.Empty,
                szVolumeName = string.Empty,
                szFileSystem = string.Empty
            };
            if (region != null)
            {
                property.dwDiskId = diskId;
                property.dwRegionNumber = (uint)region.Number;
                property.llOffset = region.Offset;
                property.llSize = region.Length;
                property.llFreeBytes = FreeBytes(region);
                property.llStartCluster = region.Offset / ClusterSize;
                property.szMnemonic = Fit(region.Mnemonic, MnemonicText);
                property.szVolumeName = Fit(region.VolumeName, ShortText);
                property.szFileSystem = Fit(region.FileSystem, FileSystemText);
                property.bIsSystem = region.IsSystem;
                property.bIsBoot = region.IsBoot;
                property.bIsPageFile = region.IsPageFile;
                property.bIsUnpartitioned = region.Unpartitioned;
            }
            ptr = Hand(ref _regionBuffer, property);
            return region != null;
        }

        /// <summary>Writes the struct into this thread's buffer for the call site (allocated once, reused by the next call).</summary>
        private static IntPtr Hand<T>(ref IntPtr buffer, T value) where T : struct
        {
            if (buffer == IntPtr.Zero) buffer = Marshal.AllocHGlobal(Marshal.SizeOf<T>());
            Marshal.StructureToPtr(value, buffer, false);
            return buffer;
        }

        /// <summary>Cuts a string to fit a ByValTStr of size chars (room for the terminating 0).</summary>
        private static string Fit(string text, int size)
        {
            if (string.IsNullOrEmpty(text)) return string.Empty;
            return text.Length < size ? text : text.Substring(0, size - 1);
        }

        private static List<DiskEntry> Load()
        {
            var disks = new List<DiskEntry>();
            string tablePath = Environment.GetEnvironmentVariable(EnvironmentVariable);
            if (string.IsNullOrWhiteSpace(tablePath)) return disks;
            try
            {
                tablePath = Path.GetFullPath(tablePath);
                var options = new JsonSerializerOptions
                {
                    PropertyNameCaseInsensitive = true,
                    ReadCommentHandling = JsonCommentHandling.Skip,
                    AllowTrailingCommas = true
                };
                DeviceTableFile file = JsonSerializer.Deserialize<DeviceTableFile>(File.ReadAllText(tablePath), options);
                string baseFolder = Path.GetDirectoryName(tablePath);
                if (file?.Disks == null) return disks;
                foreach (DiskEntry disk in file.Disks)
                {
                    if (disk == null) continue;
                    disk.Image = Resolve(baseFolder, disk.Image);
                    if (disk.BytesPerSector == 0) disk.BytesPerSector = 512;
                    var regions = new List<RegionEntry>();
                    if (disk.Regions != null)
                    {
                        foreach (RegionEntry region in disk.Regions)
                        {
                            if (region == null) continue;
                            region.Number = region.NumberInTable ?? regions.Count;
                            region.Folder = Resolve(baseFolder, region.Folder);
                            regions.Add(region);
                        }
                    }
                    disk.Regions = regions;
                    disks.Add(disk);
                }
            }
            catch (Exception)
            {
                // an unreadable table means no disks
                disks.Clear();
            }
            return disks;
        }

        private static string Resolve(string baseFolder, string path)
        {
            if (string.IsNullOrWhiteSpace(path)) return null;
            return Path.GetFullPath(Path.IsPathRooted(path) ? path : Path.Combine(baseFolder, path));
        }
    }
}
