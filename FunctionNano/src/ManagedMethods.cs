using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.Linq;
using System.Runtime.InteropServices;
using System.Security.Principal;
using FunctionNative;
using SafeEraseResources;

namespace FunctionNano
{
    /// <summary>
    /// The engine's drives, regions and recycle bin as the program's own objects, the texts of
    /// error codes, and the licence, update and About calls of the engine.
    /// </summary>
    public static class ManagedMethods
    {
        [DllImport("libc", EntryPoint = "geteuid")]
        private static extern uint GetEffectiveUserId();

        /// <summary>
        /// Every disk of the engine followed by its regions.
        /// </summary>
        /// <param name="onlyRegions">leave the disks out</param>
        /// <param name="onlyRegionsWithFileSystem">leave out regions without a file system</param>
        /// <param name="refresh">let the engine look for drives again first</param>
        /// <param name="withUnpartitionedAreas">include the areas that belong to no partition</param>
        public static List<XmlFileSystemObject> GetDrivesAndRegions(bool onlyRegions, bool onlyRegionsWithFileSystem, bool refresh, bool withUnpartitionedAreas)
        {
            if (refresh) AgentFunctions.RefreshDrives();
            var result = new List<XmlFileSystemObject>();
            uint driveCount = AgentFunctions.GetDriveCount();
            for (uint driveNumber = 0; driveNumber < driveCount; driveNumber++)
            {
                XmlFileSystemObject disk = CreateDisk(AgentFunctions.GetDriveProperty(driveNumber));
                if (!onlyRegions) result.Add(disk);
                foreach (XmlFileSystemObject region in GetRegions(disk, withUnpartitionedAreas))
                {
                    if (onlyRegionsWithFileSystem && string.IsNullOrEmpty(region.FileSystem)) continue;
                    result.Add(region);
                }
            }
            return result;
        }

        public static List<XmlFileSystemObject> GetRegionsOfDisk(int diskId)
        {
            return GetDrivesAndRegions(true, false, false, false).Where(region => region.DiskId == diskId).ToList();
        }

        /// <summary>
        /// The regions of the disk that can only be erased while Windows does not run from them.
        /// </summary>
        public static List<XmlFileSystemObject> GetOfflineDeletableRegionsOfDisk(int diskId)
        {
            return GetRegionsOfDisk(diskId).Where(region => region.IsOnlyDestructableOffline).ToList();
        }

        private static XmlFileSystemObject CreateDisk(NativeMethods.DRIVE_PROPERTY drive)
        {
            return new XmlFileSystemObject
            {
                ObjectType = XmlFileSystemObjectType.Disk,
                DiskId = (int)drive.dwDiskId,
                DriveNumber = (int)drive.dwDiskId,
                RegionId = -1,
                Size = drive.llSize,
                ReadableSizeString = Helper.GetReadableFileSize(drive.llSize),
                DiskName = (drive.szVendor + " " + drive.szProduct).Trim(),
                VendorName = drive.szVendor,
                SerialNumber = drive.szSerialNumber,
                Revision = drive.szRevision,
                BusType = (XmlBusType)drive.iBusType,
                DiskType = (XmlDiskType)drive.iDiskType,
                IsSystemDrive = drive.bIsSystemDisk
            };
        }

        private static IEnumerable<XmlFileSystemObject> GetRegions(XmlFileSystemObject disk, bool withUnpartitionedAreas)
        {
            uint regionCount = AgentFunctions.GetDriveRegionsCount((uint)disk.DiskId);
            for (uint index = 0; index < regionCount; index++)
            {
                NativeMethods.REGION_PROPERTY? property = AgentFunctions.GetRegionProperty((uint)disk.DiskId, index);
                if (!property.HasValue) continue;
                NativeMethods.REGION_PROPERTY region = property.Value;
                if (region.bIsUnpartitioned && !withUnpartitionedAreas) continue;
                yield return new XmlFileSystemObject
                {
                    ObjectType = XmlFileSystemObjectType.Region,
                    ObjectPath = region.szMnemonic,
                    ObjectMnemonicName = region.szMnemonic,
                    VolumeName = region.szVolumeName,
                    FileSystem = region.szFileSystem,
                    DiskId = disk.DiskId,
                    DriveNumber = disk.DriveNumber,
                    RegionNumber = (int)region.dwRegionNumber,
                    RegionId = (int)region.dwRegionNumber,
                    StartCluster = region.llStartCluster,
                    Size = region.llSize,
                    ReadableSizeString = Helper.GetReadableFileSize(region.llSize),
                    DiskName = disk.DiskName,
                    VendorName = disk.VendorName,
                    SerialNumber = disk.SerialNumber,
                    Revision = disk.Revision,
                    BusType = disk.BusType,
                    DiskType = disk.DiskType,
                    IsSystemDrive = region.bIsSystem,
                    IsActiv = region.bIsBoot,
                    IsPageFileDrive = region.bIsPageFile,
                    ObjectIsDisabled = region.bIsUnpartitioned,
                    // Windows holds its own system, boot and page file regions while it runs.
                    IsOnlyDestructableOffline = (region.bIsSystem || region.bIsBoot || region.bIsPageFile) && !Helper.AmIPE()
                };
            }
        }

        /// <summary>
        /// The current user's recycle bin: one folder per drive, or the items in them.
        /// </summary>
        public static string[] ListTrashFiles(bool getRecycleBinFolderPerDrive)
        {
            return AgentFunctions.ListTrashFiles(GetSIDOfCurrentUser(), getRecycleBinFolderPerDrive);
        }

        /// <summary>
        /// The Windows security identifier of the user; elsewhere the identifier that stands for the
        /// Unix user (S-1-22-1-uid).
        /// </summary>
        public static string GetSIDOfCurrentUser()
        {
            if (OperatingSystem.IsWindows()) return WindowsIdentity.GetCurrent().User?.Value;
            return "S-1-22-1-" + GetEffectiveUserId();
        }

        public static string GetWin32ErrMsg(uint win32Error)
        {
            return new Win32Exception((int)win32Error).Message;
        }

        /// <summary>
        /// Text for the engine's own error codes (those with 0x60000000 set).
        /// </summary>
        public static string GetUserDefinedErrorMessage(uint errorCode)
        {
            return string.Format("{0} 0x{1:X8}", Strings.Error, errorCode);
        }

        /// <summary>
        /// Ends the Windows session: flags as ExitWindowsEx takes them (2 reboot, 4 force).
        /// </summary>
        public static bool DoExitWin(int flags)
        {
            if (!OperatingSystem.IsWindows()) return false;
            string arguments = ((flags & 2) != 0 ? "/r" : "/s") + ((flags & 4) != 0 ? " /f" : string.Empty) + " /t 0";
            using Process shutdown = Process.Start(new ProcessStartInfo("shutdown.exe", arguments) { CreateNoWindow = true, UseShellExecute = false });
            return shutdown != null;
        }

        public static bool CheckForUpdates(uint hours, bool showNoUpdateMessage, out bool isUpdateAvailable, out bool isPendingReboot, out bool needMoreRights)
        {
            return NativeMethods.CheckForUpdatesIntern((int)hours, showNoUpdateMessage, out isUpdateAvailable, out isPendingReboot, out needMoreRights);
        }

        public static bool ShowAbout(string parameters)
        {
            return NativeMethods.ShowAboutIntern(parameters);
        }

        /// <summary>
        /// The licence state from the engine's licensing part.
        /// </summary>
        public static NativeTypes.REGISTRATIONDATA CheckForRegistration(bool showWizard, bool silent, string productName)
        {
            var data = new NativeTypes.REGISTRATIONDATA();
            NativeMethods.CheckForRegistrationIntern(showWizard, silent, productName, ref data);
            return data;
        }
    }
}
