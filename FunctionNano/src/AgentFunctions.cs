/*
 * Builds a bootable WinPE erase environment from the machine's Windows recovery image, and wraps
 * the native erase engine for the service layer. PrepareBootEnvironment runs the boot build in a
 * fixed order. It discards stale DISM mounts, copies winre.wim into a product folder on the system
 * drive and adds a RAM-disk boot entry that points at it. It then mounts the copy, adds the
 * runtime, product files, registry exports and startup scripts, and commits the unmount. The
 * engine wrappers hand managed callbacks to NativeMethods; each callback turns the native progress
 * structure into event data for a ServiceInterface handler and returns that handler's answer. Two
 * static flags are shared state: _pauseEngine holds every progress callback while it is set, and
 * CancelPePrepare is checked between boot-build steps and cleared when a build ends.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.DirectoryServices.AccountManagement;
using System.IO;
using System.Linq;
using System.Net;
using System.Runtime.InteropServices;
using System.Xml;
using Microsoft.Win32;
using FunctionNative;

namespace FunctionNano {
  public static class AgentFunctions {
    /// <summary>
    /// Read by every engine progress callback, which polls it every 500 ms while it is true. This
    /// blocks the native engine's thread inside its callback until ContinueEngine clears it.
    /// </summary>
    public static bool _pauseEngine = false;
    /// <summary>
    /// Set by CancelBootEnvironmentPrepare and checked between the steps of PrepareBootEnvironment.
    /// It is reset in that method's finally, so a cancel request lasts only for the build that is
    /// running.
    /// </summary>
    private static bool CancelPePrepare = false;

    /// <summary>
    /// Win32 call that reports whether the machine booted through legacy BIOS or UEFI. It returns
    /// false on failure and leaves FirmwareType unchanged.
    /// </summary>
    [DllImport("kernel32.dll")]
    private static extern bool GetFirmwareType(ref UInt32 FirmwareType);

    /// <summary>
    /// Both product.reg and qualerio.reg must already exist in the mount directory, or ReadAllText
    /// throws. The caller exports them first.
    /// </summary>
    public static bool FixupRegFiles(string wimmountdir, string safeerasedir, string productShort) {
      // Rewrites both exported registry files in place, so that every path value that named the
      // installed product folder names the copy under X: inside WinPE instead.
      string prevContent = File.ReadAllText(Path.Combine(wimmountdir, "product.reg"));
      // Double the backslashes
      safeerasedir = safeerasedir.Replace(@"\", @"\\");
      // Paths in an exported .reg file have doubled backslashes, so the search string must be
      // doubled too or nothing matches. A trailing separator is kept. For example, C:\Prog\QUALERIO\
      // becomes C:\\Prog\\QUALERIO\\ and is replaced by x:\\QUALERIO\\, so values point into the RAM-disk
      // copy.
      prevContent = prevContent.Replace(safeerasedir, safeerasedir.Last() == '\\' ? "x:\\\\" + productShort + "\\\\" : "x:\\\\" + productShort);
      File.WriteAllText(Path.Combine(wimmountdir, "product.reg"), prevContent);

      // Now same for qualerio.reg
      prevContent = File.ReadAllText(Path.Combine(wimmountdir, "qualerio.reg"));
      // Reuses the doubled search string from above, so the second file gets the same mapping as
      // the first.
      prevContent = prevContent.Replace(safeerasedir, safeerasedir.Last() == '\\' ? "x:\\\\" + productShort + "\\\\" : "x:\\\\" + productShort);
      File.WriteAllText(Path.Combine(wimmountdir, "qualerio.reg"), prevContent);

      // Returns true on every path that reaches here; any I/O failure arrives as an exception for
      // PrepareBootEnvironment's catch.
      return true;
    }

    /// <summary>
    /// Startup script for WinPE. It imports both registry exports first, so the product's settings
    /// exist before its GUI starts, then runs the GUI and waits for it; the final pause keeps the
    /// console open after the GUI exits.
    /// </summary>
    public static bool WriteStartCMD(string wimmountdir) {
      string data = "REG IMPORT X:\\product.reg" + Environment.NewLine + "REG IMPORT X:\\qualerio.reg" + Environment.NewLine + "START /MIN" + Environment.NewLine + "start /wait x:\\QUALERIO\\SafeEraseGUI.EXE"+Environment.NewLine+"pause";
      string path = Path.Combine(wimmountdir, "start.cmd");
      File.WriteAllText(path, data);
      return true;
    }

    public static bool WriteWinpeshlINI(string wimmountdir) {
      // WinPE reads winpeshl.ini at boot and runs AppPath instead of its default shell, so the
      // image goes straight into start.cmd.
      string data = "[LaunchApp]" + Environment.NewLine + "AppPath=cmd /c X:\\start.cmd" + Environment.NewLine;
      string path = Path.Combine(wimmountdir, "windows\\system32\\winpeshl.ini");
      if (!File.Exists(path)) {
        File.WriteAllText(path, data);
        return true;
      }
      // Attributes are cleared first, because a read-only or system flag on the existing file
      // would make File.Delete throw.
      File.SetAttributes(path, FileAttributes.Normal);
      File.Delete(path);
      File.WriteAllText(path, data);
      return true;
    }

    /// <summary>
    /// Exports the product's registry key with reg.exe into product.reg in the mount root, which
    /// X:\ becomes after boot. Returns false if reg.exe cannot start or exits non-zero.
    /// </summary>
    public static bool ExportProductRegistry(string wimmountdir) {
      string tempFilename = Path.Combine(wimmountdir, "product.reg");
      // Any old export is removed first, so a failed export cannot leave an earlier file behind
      // for FixupRegFiles to read.
      if (File.Exists(tempFilename)) {
        File.Delete(tempFilename);
      }
      const string keyPath = @"HKLM\Software\ALRITRA\ALRITRA SafeErase""";

      Process process = Process.Start("reg.exe", "export \"" + keyPath + " " + tempFilename);
      if (process == null) {
        return false;
      }
      process.WaitForExit();
      if (process.ExitCode != 0) {
        return false;
      }
      return true;
    }

    /// <summary>
    /// Exports the product's registry key into qualerio.reg with the same steps and failure results
    /// as ExportProductRegistry.
    /// </summary>
    public static bool ExportSafeEraseRegistry(string wimmountdir) {
      string tempFilename = Path.Combine(wimmountdir, "qualerio.reg");
      if (File.Exists(tempFilename)) {
        File.Delete(tempFilename);
      }
      const string keyPath = @"HKLM\Software\ALRITRA\ALRITRA SafeErase";

      Process process = Process.Start("reg.exe", "export \"" + keyPath + "\" " + tempFilename);
      if (process == null) {
        return false;
      }
      process.WaitForExit();
      if (process.ExitCode != 0) {
        return false;
      }
      return true;
    }

    /// <summary>
    /// Finds the partition that holds the active WinRE image and returns it as a GLOBALROOT device
    /// path. It reads the WinreLocation element of reagent.xml, matches its guid and id to a disk,
    /// then matches the disk number and offset to a partition. Returns null if an attribute is
    /// missing or no disk or partition matches. A missing reagent.xml throws; PrepareRecoveryWim
    /// catches that.
    /// </summary>
    public static string GetRecoveryImagePath()
    {
      XmlDocument reagentXmlDoc = new XmlDocument();
      reagentXmlDoc.LoadXml(File.ReadAllText(@"c:\windows\system32\recovery\reagent.xml"));
      XmlNodeList nodeList = reagentXmlDoc.GetElementsByTagName("WinreLocation");
      if (nodeList.Count == 0)
        return null;
      XmlNode winRELocNode = nodeList[0];
      if (winRELocNode == null)
        return null;
      if (winRELocNode.Attributes == null)
        return null;
      string locationOffset = winRELocNode.Attributes["offset"]?.Value;
      string locationGuid = winRELocNode.Attributes["guid"]?.Value;
      string locationPath = winRELocNode.Attributes["path"]?.Value;
      string locationId = winRELocNode.Attributes["id"]?.Value;
      if (locationOffset == null || locationGuid == null || (locationPath == null || locationId == null))
        return null;
      // The offset attribute is matched exactly against Partition.Offset further down; id is read
      // as the disk signature.
      ulong offset = Convert.ToUInt64(locationOffset);
      Guid guid = Guid.Parse(locationGuid);
      uint signature = Convert.ToUInt32(locationId);
      uint? diskNumber = new uint?();
      foreach (Disk instance in Disk.GetInstances()) {
        // A disk whose Guid is null skips the guid test and is matched on its signature alone; a
        // disk with a Guid must match both.
        if (instance.Guid != null && !Guid.Parse(instance.Guid).Equals(guid))
          continue;
        if (instance.Signature != signature)
          continue;
        diskNumber = new uint?(instance.Number);
        break;
      }
      if (!diskNumber.HasValue)
        return null;
      uint? partitionNumber = new uint?();
      foreach (Partition instance in Partition.GetInstances()) {
        uint instanceDiskNumber = instance.DiskNumber;
        if (instanceDiskNumber != diskNumber || offset != instance.Offset)
          continue;
        partitionNumber = new uint?(instance.PartitionNumber);
        break;
      }
      if (!partitionNumber.HasValue)
        return null;
      // Example: disk 0, partition 4 and path \Recovery\WindowsRE give
      // \\.\GLOBALROOT\device\harddisk0\partition4\Recovery\WindowsRE.
      return string.Format("\\\\.\\GLOBALROOT\\device\\harddisk{0}\\partition{1}{2}", diskNumber, partitionNumber, locationPath);
    }
    /// <summary>
    /// Copies the recovery image into a fresh product folder on the system drive, sets up the
    /// RAM-disk boot entry for it, and returns the mount folder and the copy's path. All
    /// exceptions, including from PrepareWinRE, are logged and turn into false.
    /// </summary>
    public static bool PrepareRecoveryWim(out string wimMountDir, out string wimFile, ref bool cancel) {
      wimMountDir = "";
      wimFile = "";
      try {
        string winDir = Environment.GetFolderPath(Environment.SpecialFolder.System);
        // If GetRecoveryImagePath returns null, this becomes just \winre.wim; the File.Exists
        // check below then falls back to the copy under system32\recovery.
        string recoveryFile = GetRecoveryImagePath() + @"\winre.wim";
        string fileName = Path.Combine(winDir, "recovery", "winre.wim");
        char drive = winDir[0];

        if (!File.Exists(recoveryFile))
          recoveryFile = fileName;
        if (!File.Exists(recoveryFile)) {
          throw new FileNotFoundException("Recovery wim");
        }
        
        // Clears hidden, system and read-only flags on the source image before it is copied.
        File.SetAttributes(recoveryFile, FileAttributes.Normal);

        // The folder sits in the root of the system drive; PrepareWinRE and the BCD ramdisk
        // settings expect this exact location.
        string safeEraseDir = string.Format("{0}:\\QUALERIO",drive);
        string wimCopyPath = Path.Combine(safeEraseDir,"qualerio.wim");
        // The folder is rebuilt from scratch because the File.Copy below does not overwrite, so an
        // existing qualerio.wim would make it throw.
        if (Directory.Exists(safeEraseDir)){
          Directory.Delete(safeEraseDir,true);
        }
        Directory.CreateDirectory(safeEraseDir);
        File.Copy(recoveryFile,wimCopyPath);
        // The mount folder is the mount folder in the root of the system drive, the same path that
        // MakeSystemConsistent discards.
        wimMountDir = drive+":\\mount";
        wimFile = wimCopyPath;

        // Must run after the folder exists, because PrepareWinRE copies boot.sdi into it.
        PrepareWinRE();
        return true;
      } catch (Exception e) {
        LogClass.WriteToLog(e.ToString());
        return false;
      }
    }

    /// <summary>
    /// Runs bcdedit.exe with the given arguments, waits for it to exit, logs the command with its
    /// exit code, and returns that code.
    /// </summary>
    public static int BcdEdit(string arguments) {
      Process process = new Process {
        StartInfo = new ProcessStartInfo {
          FileName = "bcdedit.exe",
          Arguments = arguments
        }
      };
      process.Start();
      process.WaitForExit();
      LogClass.WriteToLog(string.Format("\"bcdedit {0}\" returns {1}", arguments, process.ExitCode));
      return process.ExitCode;
    }

    /// <summary>
    /// Returns the firmware type value, or 0 if the Win32 call fails.
    /// </summary>
    public static uint GetFirmwareType() {
        uint iType = 0;
        if (GetFirmwareType(ref iType)) {
            return iType;
        }
        return 0;
    }

    public static bool IsWindowsUEFI() {
      // In the Win32 firmware type enumeration, 2 means UEFI; 0 from a failed call counts as not
      // UEFI.
      return GetFirmwareType() == 2;
    }

    /// <summary>
    /// Adds a boot-manager entry that boots WinPE from the copied image as a RAM disk. It makes the
    /// entry the default and returns its new GUID. The entry must exist before its /set commands,
    /// and {ramdiskoptions} must be created before its own /set commands. Exit codes are only
    /// logged by BcdEdit, so the sequence always runs to the end.
    /// </summary>
    public static Guid PrepareWinRE() {
      Guid osguid = Guid.NewGuid();
      // The system drive, where PrepareRecoveryWim made the folder (C: in the examples below).
      char drive = Environment.GetFolderPath(Environment.SpecialFolder.System)[0];
      // Copy file C:\windows\boot\dvd\EFI\boot.sdi C:\qualerio\boot.sdi
      File.Copy(Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.Windows), @"Boot\DVD\EFI\boot.sdi"), drive + @":\qualerio\boot.sdi",true);

      // bcdedit /create {GUID} /d <description> -application osloader
      BcdEdit(string.Format("/create {{{0}}} /d \"ALRITRA SafeErase\" -application osloader", osguid));

      // bcdedit /set {GUID} device ramdisk=[C:]\qualerio\qualerio.wim,{ramdiskoptions}
      BcdEdit(string.Format("/set {{{0}}} device ramdisk=[{1}:]\\qualerio\\qualerio.wim,{{ramdiskoptions}}", osguid, drive));
     
      // bcdedit /set {GUID} path \windows\system32\winload.efi (UEFI) or \windows\system32\winload.exe
      if (IsWindowsUEFI()) 
        BcdEdit(string.Format("/set {{{0}}} path \\windows\\system32\\winload.efi", osguid));
      else
        BcdEdit(string.Format("/set {{{0}}} path \\windows\\system32\\winload.exe", osguid));

      // bcdedit /set {GUID} osdevice ramdisk=[C:]\qualerio\qualerio.wim,{ramdiskoptions}
      BcdEdit(string.Format("/set {{{0}}} osdevice ramdisk=[{1}:]\\qualerio\\qualerio.wim,{{ramdiskoptions}}", osguid, drive));

      // bcdedit /set {OSGUID} systemroot \windows
      BcdEdit(string.Format("/set {{{0}}} systemroot \\windows", osguid));

      // bcdedit /set {OSGUID} winpe yes
      BcdEdit(string.Format("/set {{{0}}} winpe yes",osguid));

      // bcdedit /set {OSGUID} nx optin
      BcdEdit(string.Format("/set {{{0}}} nx optin",osguid));

      // bcdedit /set {OSGUID} detecthal yes
      BcdEdit(string.Format("/set {{{0}}} detecthal yes",osguid));

      // bcdedit /create {ramdiskoptions}
      BcdEdit("/create {ramdiskoptions}");

      // bcdedit /set {ramdiskoptions} ramdisksdidevice partition=C:
      BcdEdit("/set {ramdiskoptions} ramdisksdidevice partition=" + drive + ":");

      // bcdedit /set {ramdiskoptions} ramdisksdipath \qualerio\boot.sdi
      BcdEdit("/set {ramdiskoptions} ramdisksdipath \\qualerio\\boot.sdi");

      // bcdedit /displayorder {OSGUID} /addlast
      BcdEdit(string.Format("/displayorder {{{0}}} /addlast", osguid));

      // bcdedit /default {OSGUID}
      BcdEdit(string.Format("/default {{{0}}}", osguid));

      // bcdedit /timeout 5
      BcdEdit("/timeout 5");


      // bcdedit /set {default} bootmenupolicy legacy
      BcdEdit("/set {default} bootmenupolicy legacy");
      return osguid;
    }

    /// <summary>
    /// Mounts image index 1 of the wim into the mount folder with DISM, creating the folder first.
    /// Returns false, after logging, if DISM cannot start or exits non-zero.
    /// </summary>
    public static bool MountRecoveryWim(string wimMountDir, string wimFile) {
      try {
        Directory.CreateDirectory(wimMountDir);
        String parameter = "/mount-wim /wimfile:" + wimFile + " /index:1 /mountdir:" + wimMountDir;
        Process p = Process.Start("dism.exe", parameter);
        if (p == null)
          throw new Exception("Cannot execute dism!");
        p.WaitForExit();
        if (p.ExitCode != 0) {
          throw new Exception("Execute dism failed! Error: " + p.ExitCode);
        }
      } catch (Exception e) {
        LogClass.WriteToLog(e.ToString());
        return false;
      }
      return true;
    }

    /// <summary>
    /// Unmounts with /commit, so all changes made in the mount folder are written into the wim. The
    /// finally always tries to remove the mount folder, even after a failed unmount.
    /// Directory.Delete here is not recursive, so a folder that is not empty throws; that is only
    /// logged and does not change the result.
    /// </summary>
    public static bool UnmountRecoveryWim(string wimMountDir) {
      try {
        try {
          string parameter = "/unmount-wim /mountdir:" + wimMountDir + " /commit";
          Process p = Process.Start("dism.exe", parameter);
          if (p == null)
            throw new Exception("Cannot execute dism!");
          p.WaitForExit();
          if (p.ExitCode != 0)
            throw new Exception("Execute dism failed! Error: " + p.ExitCode);
        } catch (Exception e) {
          LogClass.WriteToLog(e.ToString());
          return false;
        }
      } finally {
        try {
          Directory.Delete(wimMountDir);
        } catch (Exception e) {
          LogClass.WriteToLog(e.ToString());
        }
      }
      return true;
    }

    /// <summary>
    /// Copies a folder tree recursively, overwriting files that already exist. Each call catches
    /// its own exceptions, so an error stops the rest of that one folder, while the caller's loop
    /// goes on with the next sibling folder.
    /// </summary>
    public static void CopyFolder(string sourceFolder, string destFolder) {
      try {
        // copy files
        if (!Directory.Exists(destFolder))
          Directory.CreateDirectory(destFolder);
        string[] files = Directory.GetFiles(sourceFolder);
        foreach (string sourceFile in files) {
          string name = Path.GetFileName(sourceFile);
          if (name == null)
            continue;
          string dest = Path.Combine(destFolder, name);
          if (File.Exists(dest)) {
            // Clears read-only and similar flags on the target so it can be deleted and replaced.
            File.SetAttributes(dest, FileAttributes.Normal);
            File.Delete(dest);
          }
          File.Copy(sourceFile, dest, true);
        }
        // copy subfolders
        string[] folders = Directory.GetDirectories(sourceFolder);
        foreach (string dir in folders) {
          string name = Path.GetFileName(dir);
          if (name == null)
            continue;
          string dest = Path.Combine(destFolder, name);
          CopyFolder(dir, dest);
        }
      } catch (Exception e) {
        LogClass.WriteToLog(e.ToString());
      }
    }

    /// <summary>
    /// Copies one file and ignores any failure, so a DLL missing on the host does not stop the
    /// others.
    /// </summary>
    private static void CopyOptionalFile(string source, string destination) {
      try {
        File.Copy(source, destination, true);
      } catch {}
    }

    /// <summary>
    /// Copies a fixed set of DLLs from the host's system32 into the image's system32. Because each
    /// copy ignores its own errors, the catch here is reached only if building the paths throws.
    /// </summary>
    public static bool CopyAdditionalSystemDlls(string wimMountDir) {
      try {
        //copies dlls that are needed for colored log output and unable to identify them eveytime properly
        string sourceDirectory = Environment.GetFolderPath(Environment.SpecialFolder.System);
        string destDirectory = Path.Combine(wimMountDir, "windows\\system32");
        CopyOptionalFile(Path.Combine(sourceDirectory, "bcp47langs.dll"), Path.Combine(destDirectory, "bcp47langs.dll"));
        CopyOptionalFile(Path.Combine(sourceDirectory, "mscms.dll"), Path.Combine(destDirectory, "mscms.dll"));
        CopyOptionalFile(Path.Combine(sourceDirectory, "oledlg.dll"), Path.Combine(destDirectory, "oledlg.dll"));
        CopyOptionalFile(Path.Combine(sourceDirectory, "coloradapterclient.dll"),Path.Combine(destDirectory, "coloradapterclient.dll"));
        CopyOptionalFile(Path.Combine(sourceDirectory, "windowscodecsext.dll"), Path.Combine(destDirectory, "windowscodecsext.dll"));
      }catch(Exception e){
        LogClass.WriteToLog(e.ToString());
        LogClass.WriteToLog(e.InnerException.ToString());
        return false;
      }
      return true;
    }

    /// <summary>
    /// Clears DISM state left by an earlier run. It first discards any image still mounted at the
    /// mount folder on the system drive, then runs /cleanup-wim. Both processes are awaited, and a
    /// missing process is skipped.
    /// </summary>
    public static void MakeSystemConsistent(ref bool cancel) {
      //dism /cleanup-wim
      //dism /unmount-wim /mountdir:d:\mount /discard
      Process process;
      string winDir = Environment.GetFolderPath(Environment.SpecialFolder.System);
      char drive = winDir[0];

      process = Process.Start("dism.exe", string.Format("/unmount-wim /mountdir:{0}:\\mount /discard",drive));
      process?.WaitForExit();
      // Checked between the two DISM calls; the exception reaches PrepareBootEnvironment's catch
      // and ends the build with false.
      if (cancel)
        throw new OperationCanceledException();

      process = Process.Start("dism.exe", "/cleanup-wim");
      process?.WaitForExit();
    }
    #region wrapper
    /// <summary>
    /// RefreshDrives
    /// </summary>
    internal static void RefreshDrives() {
      NativeMethods.RefreshDrivesIntern();
    }

    /// <summary>
    /// GetDriveCount
    /// </summary>
    internal static uint GetDriveCount() {
      return NativeMethods.GetDriveCountIntern();
    }

    /// <summary>
    /// GetDriveRegionsCount
    /// </summary>
    internal static uint GetDriveRegionsCount(uint diskId) {
      return NativeMethods.GetDriveRegionsCountIntern(diskId);
    }

    /// <summary>
    /// GetDriveProperty
    /// </summary>
    internal static NativeMethods.DRIVE_PROPERTY GetDriveProperty(uint driveNumber) {
      // Returns a default-initialized DRIVE_PROPERTY if the native call fails. GetRegionProperty
      // returns null in the same case, so callers cannot tell a failed drive lookup from a real
      // but empty one.
      IntPtr ptr = new IntPtr();

      try {
        if (!NativeMethods.GetDrivePropertyIntern(driveNumber, ref ptr))
          return new NativeMethods.DRIVE_PROPERTY();
        return (NativeMethods.DRIVE_PROPERTY)Marshal.PtrToStructure(ptr, typeof(NativeMethods.DRIVE_PROPERTY));
      } finally {
        if (ptr != IntPtr.Zero)
          Marshal.DestroyStructure(ptr, typeof(NativeMethods.DRIVE_PROPERTY));
      }

       
    }

    /// <summary>
    /// GetRegionProperty
    /// </summary>
    internal static NativeMethods.REGION_PROPERTY? GetRegionProperty(uint diskId, uint regionNumber) {
      IntPtr ptr = new IntPtr();
      try {
        if (!NativeMethods.GetRegionPropertyIntern(diskId, regionNumber, ref ptr))
          return null;
        // A native success that still hands back no structure is treated the same as a failure.
        if (ptr == IntPtr.Zero)
          return null;
        return (NativeMethods.REGION_PROPERTY)Marshal.PtrToStructure(ptr, typeof(NativeMethods.REGION_PROPERTY));
      } finally {
        if (ptr != IntPtr.Zero)
          Marshal.DestroyStructure(ptr, typeof(NativeMethods.REGION_PROPERTY));
      }
    }

    /// <summary>
    /// ListTrashFiles
    /// </summary>
    internal static string[] ListTrashFiles(string userSid, bool getRecycleBinFolderPerDrive) {
      // Asks the engine for recycle-bin paths for the user's SID. The native call returns an array
      // of currentVolumes pointers to UTF-16 strings. Each string is copied into managed memory,
      // and the native array is then released with FreeTrashFiles. Returns an empty array if the
      // native pointer is null.
      List<string> ret = new List<string>();
      ret.Clear();
      IntPtr lpRecycleBinContent = IntPtr.Zero;
      uint currentVolumes = 0;
      LogClass.WriteToLog("try List NativeMethods.ListTrashFiles");
      IntPtr ptr = NativeMethods.ListTrashFiles(userSid, ref lpRecycleBinContent, ref currentVolumes, getRecycleBinFolderPerDrive);
      LogClass.WriteToLog("successfully listed Trashfiles");
      if (ptr == IntPtr.Zero)
        return new string[0];
      LogClass.WriteToLog("res contains trashfiles");
      string[] res = new string[currentVolumes];
      IntPtr[] addresses = new IntPtr[currentVolumes];
      LogClass.WriteToLog("try Marshal.copy");
      // Copies the pointer array first, so that each entry can be read as its own string.
      Marshal.Copy(ptr, addresses, 0, (int)currentVolumes);
      LogClass.WriteToLog("successfully copied from unmanaged pointer to managed pointer");
      for(int i = 0;i < currentVolumes; i++){
        ret.Add(Marshal.PtrToStringUni(addresses[i]));
      }
      LogClass.WriteToLog("successfully added all trashfiles to list");
      LogClass.WriteToLog("try NativeMethods.FreeTrashFiles");
      // Release happens only after all strings have been copied; reading addresses after this
      // point would use freed memory.
      NativeMethods.FreeTrashFiles(ptr, currentVolumes);
      LogClass.WriteToLog("successfully freed Trashfiles");

      return ret.ToArray();
    }

    /// <summary>
    /// Progress callback for UneraseAnalyze. It blocks while paused, then passes the found file
    /// name, progress and count to the service handler. A handler result of 0 goes back to the
    /// engine; every other case, including null callback data, returns 1.
    /// </summary>
    private static int UneraseCallback(IntPtr callbackData) {
      if (_pauseEngine) { 
        while(_pauseEngine)
          System.Threading.Thread.Sleep(500);
        }
      if (callbackData == IntPtr.Zero)
        return 1;
      var analyzeCallback = (NativeMethods.ANALYZE_CALLBACK)Marshal.PtrToStructure(callbackData, typeof(NativeMethods.ANALYZE_CALLBACK));
      try {
        if (ServiceInterface._uneraseCallback(analyzeCallback.szFilename, analyzeCallback.iProgress,
          analyzeCallback.ullFoundCount) == 0)
          return 0;
      } catch {
        // If the handler throws on the raw file name, it is retried with the name HTML-encoded,
        // and then with the placeholder name, so that a progress report is still delivered.
        try {
          if (ServiceInterface._uneraseCallback(WebUtility.HtmlEncode(analyzeCallback.szFilename) ?? "N/A",
            analyzeCallback.iProgress, analyzeCallback.ullFoundCount)==0)
            return 0;
        } catch {
          if (ServiceInterface._uneraseCallback("N/A", analyzeCallback.iProgress,
            analyzeCallback.ullFoundCount) == 0)
            return 0;
        }
      }
      return 1;
    }

    /// <summary>
    /// UneraseAnalyze
    /// </summary>
    internal static bool UneraseAnalyze(uint driveId, uint regionNumber) {
      return NativeMethods.UneraseAnalyze(driveId, regionNumber, UneraseCallback);
    }

    /// <summary>
    /// Shared progress callback for ProcessTrash and RunList. It copies every field of the native
    /// list/erase structure into ListEventArgs, and returns 0 only when the service handler returns
    /// 0.
    /// </summary>
    private static int ListCallback(IntPtr callbackData) {
      if (_pauseEngine) { 
        while(_pauseEngine)
          System.Threading.Thread.Sleep(500);
          }
      if (callbackData == IntPtr.Zero)
        return 1;
      var listear = (NativeMethods.LISTEARSE_CALLBACK)Marshal.PtrToStructure(callbackData, typeof(NativeMethods.LISTEARSE_CALLBACK));
      ServiceInterface.ListEventArgs ev = new ServiceInterface.ListEventArgs {
        itemDoneSize = listear.llItemDoneSize,
        processStep = listear.eProcessStep,
        win32Error = listear.dwWin32Error,
        passCurrent = listear.iPassCurr,
        itemCurrent = listear.iItemCurr,
        progress = listear.iProgress,
        isItemFound = listear.bIsItemFound,
        isItemDone = listear.bIsItemDone,
        isErrorOccured = listear.bIsErrorOccurred,
        checkForCancelOnly = listear.bCheckForCancelOnly,
        isItemErase = listear.bIsItemErase,
        isStepChange = listear.bIsStepChange,
        itemName = listear.szItemName,
        itemTotal = listear.iItemTotal,
        passTotal = listear.iPassTotal,
        timeRemain = listear.iTimeRemain,
        totalBytesA = listear.llTotalBytesA
      };
      if (ServiceInterface._listCallback(ev) == 0)
        return 0;
      return 1;
    }

    /// <summary>
    /// ProcessTrash
    /// </summary>
    internal static bool ProcessTrash(string userSid, NativeMethods.ESafeEraseMethode sem, bool analyzeOnly, bool ignoreSSD)
    {
      return NativeMethods.ProcessTrash(userSid, sem, analyzeOnly, ListCallback, ignoreSSD);
    }

    /// <summary>
    /// Runs a command hidden and waits for it, returning its exit code, or -2 if it cannot be
    /// started. The two WinPE tool variables are set only when a non-blank value is given.
    /// </summary>
    public static int ExecuteProcess(string command, string parameter, string winPERoot, string oscdImgRoot) {
      ProcessStartInfo si = new ProcessStartInfo(command, parameter) {
        CreateNoWindow = true,
        WindowStyle = ProcessWindowStyle.Hidden,
        UseShellExecute = false
      };
      if (!string.IsNullOrWhiteSpace(winPERoot))
        si.EnvironmentVariables["WinPERoot"] = winPERoot;
      if (!string.IsNullOrWhiteSpace(oscdImgRoot))
        si.EnvironmentVariables["OSCDImgRoot"] = oscdImgRoot;
      try {
        Process p = new Process() { StartInfo = si };
        p.Start();
        p.WaitForExit();
        return p.ExitCode;
      } catch(Exception e) {
        LogClass.WriteToLog(e.Message);
        return -2;
      }
    }

    /// <summary>
    /// Runs the whole boot-image build and reports each stage through the interface callback.
    /// Cancel checks sit between stages, and the cancel exception is caught below like any other
    /// failure, so the caller gets false. The finally clears the cancel flag and, once a mount
    /// folder has been set, calls UnmountRecoveryWim again. That call logs instead of throwing, so
    /// it cannot replace the result.
    /// </summary>
    internal static bool PrepareBootEnvironment(string productDirectory) {
      string wimMountDir = "";
      string wimFile = "";
      try {
        ServiceInterface._interfaceCallback(ServiceInterface.ServiceAction.PrepareRecoveryWim,0, "PrepareBootEnvironment2");
        // Fix unused wim files
        MakeSystemConsistent(ref CancelPePrepare);
        if (CancelPePrepare)
          throw new OperationCanceledException();

        ServiceInterface._interfaceCallback(ServiceInterface.ServiceAction.PrepareRecoveryWim,0, "PrepareBootEnvironment2");
        if (!PrepareRecoveryWim(out wimMountDir, out wimFile, ref CancelPePrepare))
          throw new Exception("");
        if (CancelPePrepare)
          throw new OperationCanceledException();
        // mount the recovery wim
        ServiceInterface._interfaceCallback(ServiceInterface.ServiceAction.MountRecoveryWim,0, "PrepareBootEnvironment4");
        if (!MountRecoveryWim(wimMountDir, wimFile))
          return false;
        if (CancelPePrepare)
          throw new OperationCanceledException();
        // Missing DLLs are only logged; the image is still built without them.
        if (!CopyAdditionalSystemDlls(wimMountDir))
          LogClass.WriteToLog("Can not copy additional system dlls");
        if (CancelPePrepare)
          throw new OperationCanceledException();
        // copy dotnet runtime to wim
        ServiceInterface._interfaceCallback(ServiceInterface.ServiceAction.CopySafeEraseToRecoveryWim, 0, "PrepareBootEnvironment6");
        CopyFolder(@"c:\Program Files\dotnet", Path.Combine(wimMountDir,"program files","dotnet"));
        CopyFolder(productDirectory, Path.Combine(wimMountDir,"QUALERIO"));
        if (CancelPePrepare)
          throw new OperationCanceledException();
        // The registry exports must land in the mount folder before FixupRegFiles reads them; that
        // method throws if either file is missing.
        if (!ExportSafeEraseRegistry(wimMountDir))
          return false;
        if (!ExportProductRegistry(wimMountDir))
          return false;
        // productDirectory is the path being replaced, so the registry values point to the copy
        // that CopyFolder placed in the product folder of the image.
        if (!FixupRegFiles(wimMountDir, productDirectory, "QUALERIO"))
          return false;
        if (!WriteStartCMD(wimMountDir))
          return false;
        if (!WriteWinpeshlINI(wimMountDir))
          return false;
        // finish the wim image
        if (CancelPePrepare)
          throw new OperationCanceledException();
        ServiceInterface._interfaceCallback(ServiceInterface.ServiceAction.UnmountRecoveryWim, 0, "PrepareBootEnvironment7");
        // Commit writes all changes into qualerio.wim, which the boot entry's ramdisk points at.
        if (!UnmountRecoveryWim(wimMountDir))
          return false;
        if (CancelPePrepare)
          throw new OperationCanceledException();
        ServiceInterface._interfaceCallback(ServiceInterface.ServiceAction.RecoveryReady,0, "PrepareBootEnvironment9");
        return true;
      } catch (Exception ex) {
        LogClass.WriteToLog(ex.ToString());
        return false;
      } finally {
        CancelPePrepare = false;
        if (!string.IsNullOrWhiteSpace(wimMountDir))
          UnmountRecoveryWim(wimMountDir);
      }
    }

    /// <summary>
    /// Only sets the flag; the running build stops at its next check, so a DISM or copy step
    /// already under way finishes first.
    /// </summary>
    internal static bool CancelBootEnvironmentPrepare() {
      CancelPePrepare = true;
      return true;
    }

    /// <summary>
    /// Progress callback for EraseFreespace. It blocks while paused, copies the native free-space
    /// wipe structure into FreespaceWipingEventArgs, and returns 0 only when the service handler
    /// returns 0.
    /// </summary>
    private static int EraseFreespaceCallback(IntPtr callbackData)
    {
      if (_pauseEngine) { 
        while(_pauseEngine)
          System.Threading.Thread.Sleep(500);
          }
      if (callbackData == IntPtr.Zero)
        return 1;
      var fswipe = (NativeMethods.FREESPACEWIPING_CALLBACK)Marshal.PtrToStructure(callbackData, typeof(NativeMethods.FREESPACEWIPING_CALLBACK));
      ServiceInterface.FreespaceWipingEventArgs ev = new ServiceInterface.FreespaceWipingEventArgs {
        win32Error = fswipe.dwWin32Error,
        progress = fswipe.iProgress,
        passCurrent = fswipe.iPassCurr,
        diskId = fswipe.iDiskId,
        eProcessStep = fswipe.eProcessStep,
        isStepChange = fswipe.bIsStepChange,
        timeRemain = fswipe.iTimeRemain,
        checkForCancelOnly = fswipe.bCheckForCancelOnly,
        passTotal = fswipe.iPassTotal,
        FSRecordTotal = fswipe.llFSRecordTotal,
        clusterTipFileCurr = fswipe.llClusterTipFileCurr,
        clusterTipFileName = fswipe.szClusterTipFileName,
        clusterTipFileTotal = fswipe.llClusterTipFileTotal,
        freeClusterTotalBytesE = fswipe.llFreeClsuterTotalBytesE,
        freeFSRecordCurr = fswipe.llFreeFSRecordCurr,
        freeFSRecordTotal = fswipe.llFreeFSRecordTotal,
        freeFSTotalBytesE = fswipe.llFreeFSTotalBytesE,
        freeSpaceClusterCurr = fswipe.llFreeSpaceClusterCurr,
        freeSpaceClusterTotal = fswipe.llFreeSpaceClusterTotal,
        isErrorOccurred = fswipe.bIsErrorOccurred,
        regionId = fswipe.iRegionId,
        seError = fswipe.dwSeError,
        totalBytesA = fswipe.llTotalBytesA,
        totalBytesE = fswipe.llTotalBytesE
      };
      if (ServiceInterface._freespaceWipingCallback(ev) == 0)
        return 0;
      return 1;
    }

    /// <summary>
    /// EraseFreespace
    /// </summary>
    internal static bool EraseFreespace(uint diskId, uint regionNumber, bool analyzeOnly, bool doClusterTips, bool doFsRecords, 
      bool doFreeSpace, NativeMethods.ESafeEraseMethode sem, bool ignoreSSD)
    {
      // The managed callback travels inside the parameter structure instead of as a separate
      // argument; the disk, region and the three wipe selections are copied into it unchanged.
      var fsep = new NativeMethods._ERASEFREESPACE_PARAM {
        sem = sem,
        dwRegionNumber = regionNumber,
        bAnalyzeOnly = analyzeOnly,
        bIsDoClusterTips = doClusterTips,
        bIsDoFreeSpace = doFreeSpace,
        bIsDoFsRecords = doFsRecords,
        cb = EraseFreespaceCallback,
        dwDiskId = diskId
      };
      return NativeMethods.EraseFreespace(ref fsep, ignoreSSD);
    }

    /// <summary>
    /// RunList
    /// </summary>
    internal static bool RunList(string szList, NativeMethods.ESafeEraseMethode sem, bool bAnalyzeOnly, bool ignoreSSD)
    {
      return NativeMethods.RunList(szList, sem, bAnalyzeOnly, ListCallback, ignoreSSD);
    }

    ///<summary>
    /// Automatic data transfer
    /// </summary>
    private static int MoveFilesCallback(IntPtr callbackData) {
      if (_pauseEngine) { 
        while(_pauseEngine)
          System.Threading.Thread.Sleep(500);
          }
      if (callbackData == IntPtr.Zero)
        return 1;
      var callback = (NativeMethods._LISTMOVE_CALLBACK)Marshal.PtrToStructure(callbackData, typeof(NativeMethods._LISTMOVE_CALLBACK));
      if (ServiceInterface._listMoveCallback(callback) == 0)
        return 0;
      return 1;
    }

    internal static bool MoveFiles(string szList, string szTarget, NativeMethods.ESafeEraseMethode sem, bool ignoreSSD) {
      return NativeMethods.MoveFiles(szList, szTarget, sem,MoveFilesCallback,ignoreSSD);
    }

    /// <summary>
    /// Shared progress callback for EraseRegion and EraseDisk, with the same pause, null and return
    /// rules as the other callbacks.
    /// </summary>
    private static int EraseRegionCallback(IntPtr callbackData) {
      if (_pauseEngine) { 
        while(_pauseEngine)
          System.Threading.Thread.Sleep(500);
          }
      if (callbackData == IntPtr.Zero)
        return 1;
      
      var callback = (NativeMethods._DISKEARSE_CALLBACK)Marshal.PtrToStructure(callbackData, typeof(NativeMethods._DISKEARSE_CALLBACK));
      if (ServiceInterface._eraseDiskCallback(callback) == 0)
        return 0;
      return 1;
    }

    internal static bool EraseRegion(uint dwDriveId, uint dwRegionNumber, NativeMethods.ESafeEraseMethode sem, bool bAnalyzeOnly, string szReportPath, bool ignoreSSD){
      return NativeMethods.EraseRegion(dwDriveId, dwRegionNumber, sem, bAnalyzeOnly, szReportPath, EraseRegionCallback, ignoreSSD);
    }

    internal static bool EraseDisk(uint dwDriveId, NativeMethods.ESafeEraseMethode sem, bool bAnalyzeOnly, bool ignoreSSD)
    {
      return NativeMethods.EraseDisk(dwDriveId, sem, bAnalyzeOnly, EraseRegionCallback, ignoreSSD);
    }

    /// <summary>
    /// Measures, in milliseconds, how long it takes to fill and write 1 GiB (1024 × 1024 × 1024 =
    /// 1,073,741,824 bytes) of random data to a write-through file, and then removes the file.
    /// Returns -1 on any failure.
    /// </summary>
    internal static long GetMillisecondsForGigabyteDeletion(string tempfile)
    {
      try
      {
        const int fileSize = 1024 * 1024 * 1024;
        var data = new byte[fileSize];
        var stop = new Stopwatch();
        // The stopwatch starts before the random fill, so the result includes generating the data
        // as well as the write.
        stop.Start();
        var rnd = new Random(DateTime.Now.GetHashCode());
        rnd.NextBytes(data);
        // WriteThrough makes the write go to the disk instead of stopping in the cache, so the
        // time reflects the device.
        var fs = File.Create(tempfile, fileSize, FileOptions.WriteThrough);
        try
        {
          fs.Write(data, 0, fileSize);
        }
        catch
        {
          // A failed write leaves no open handle and no partial file behind.
          fs.Close();
          File.Delete(tempfile);
          throw;
        }
        fs.Close();
        stop.Stop();
        File.Delete(tempfile);
        return stop.ElapsedMilliseconds;
      }
      catch
      {
        return -1;
      }
      finally
      {
        // Forces a collection so the 1 GiB buffer is freed right away instead of waiting for a
        // later collection.
        GC.Collect();
        GC.WaitForPendingFinalizers();
      }
    }

    /// <summary>
    /// PauseEngine
    /// </summary>
    internal static bool PauseEngine() {
      // Does not stop the engine directly; it takes effect the next time the engine calls one of
      // the progress callbacks.
      _pauseEngine = true;
      return true;
    }

    /// <summary>
    /// ContinueEngine
    /// </summary>
    internal static bool ContinueEngine() {
      _pauseEngine = false;
      return true;
    }

    /// <summary>
    /// Log to file or not.
    /// </summary>
    internal static bool SetLogging(bool guiLog, string logDirectory)
    {
      LogClass.LogGui = guiLog;
      LogClass.LogDirectory = logDirectory;
      return true;
    }

    internal static bool WriteToLog(string logEntry)
    {
      LogClass.WriteToLog(logEntry);
      return true;
    }

    internal static bool InitDiskImageBaseLog() {
      // ProcessRegistryBaseKey is set for this process and its children only. It names the product
      // key under the major version, while the value below is written under the key for the major
      // assembly version.
      Environment.SetEnvironmentVariable("ProcessRegistryBaseKey", @"SOFTWARE\ALRITRA\ALRITRA SafeErase\" + Constants.MajorVersion, EnvironmentVariableTarget.Process);

      try {
        RegistryKey key = Registry.LocalMachine;
        using RegistryKey productKey = key.CreateSubKey(@"SOFTWARE\ALRITRA\ALRITRA SafeErase\" + Constants.MajorAssemblyVersion.ToString());
        productKey.SetValue("LogFile", Path.Combine(LogClass.LogDirectory,"DI_Engine.log"));
      } catch {
        return false;
      }
      return true;
    }

    internal static bool InitQUALERIOEngineLog() {
      Environment.SetEnvironmentVariable("ProcessRegistryBaseKey", @"SOFTWARE\ALRITRA\ALRITRA SafeErase\" + Constants.MajorVersion, EnvironmentVariableTarget.Process);
      // The file name holds today's date in year-month-day form, so each day's runs go to their
      // own log file.
      var loggName = String.Format("Engine_{0:yyyy-MM-dd}.log", DateTime.Today);
      try {
        RegistryKey regLocalMachine = Registry.LocalMachine;
        using RegistryKey logFile = regLocalMachine.CreateSubKey(@"SOFTWARE\ALRITRA\ALRITRA SafeErase\" + Constants.MajorVersion);
        logFile.SetValue("__LogFile__", Path.Combine(LogClass.LogDirectory, loggName));
        using RegistryKey logLevel = regLocalMachine.CreateSubKey(@"SOFTWARE\ALRITRA\ALRITRA SafeErase\" + Constants.MajorVersion);
        logLevel.SetValue("__LogLevel__", 0x0f, RegistryValueKind.DWord);
        using RegistryKey noEncrypt = regLocalMachine.CreateSubKey(@"SOFTWARE\ALRITRA\ALRITRA SafeErase\" + Constants.MajorVersion);
        noEncrypt.SetValue("__LogNoEncrypt_@@__", 0x512);
        using RegistryKey logToFile = regLocalMachine.CreateSubKey(@"SOFTWARE\ALRITRA\ALRITRA SafeErase\" + Constants.MajorVersion);
        logToFile.SetValue("__LogToFile__", 1);
        using RegistryKey noFlush = regLocalMachine.CreateSubKey(@"SOFTWARE\ALRITRA\ALRITRA SafeErase\" + Constants.MajorVersion);
        noFlush.SetValue("__NoFlush__", 0);
        using RegistryKey openConsole = regLocalMachine.CreateSubKey(@"SOFTWARE\ALRITRA\ALRITRA SafeErase\" + Constants.MajorVersion);
        openConsole.SetValue("__OpenConsole__", 0);
      } catch {
        return false;
      }
      return true;
    }

    /// <summary>
    /// Same as InitDiskImageBaseLog, but uses the folder given by the caller and writes under the
    /// major-version key.
    /// </summary>
    internal static bool InitDiskImageBaseLog2(string path) {
      Environment.SetEnvironmentVariable("ProcessRegistryBaseKey", @"SOFTWARE\ALRITRA\ALRITRA SafeErase\" + Constants.MajorVersion, EnvironmentVariableTarget.Process);

      try {
        RegistryKey key = Registry.LocalMachine;
        using RegistryKey productKey = key.CreateSubKey(@"SOFTWARE\ALRITRA\ALRITRA SafeErase\" + Constants.MajorVersion);
        productKey.SetValue("LogFile", Path.Combine(path, "DI_Engine.log"));
      } catch {
        return false;
      }
      return true;
    }

    internal static bool InitQUALERIOEngineLog2(string path)
    {
      Environment.SetEnvironmentVariable("ProcessRegistryBaseKey", @"SOFTWARE\ALRITRA\ALRITRA SafeErase\" + Constants.MajorVersion, EnvironmentVariableTarget.Process);
      var loggName = String.Format("Engine_{0:yyyy-MM-dd}.log", DateTime.Today);
      try
      {
        RegistryKey regLocalMachine = Registry.LocalMachine;
        using RegistryKey logFile = regLocalMachine.CreateSubKey(@"SOFTWARE\ALRITRA\ALRITRA SafeErase\" + Constants.MajorVersion);
        logFile.SetValue("__LogFile__", Path.Combine(path, loggName));
        using RegistryKey logLevel = regLocalMachine.CreateSubKey(@"SOFTWARE\ALRITRA\ALRITRA SafeErase\" + Constants.MajorVersion);
        logLevel.SetValue("__LogLevel__", 0x0f, RegistryValueKind.DWord);
        using RegistryKey noEncrypt = regLocalMachine.CreateSubKey(@"SOFTWARE\ALRITRA\ALRITRA SafeErase\" + Constants.MajorVersion);
        noEncrypt.SetValue("__LogNoEncrypt_@@__", 0x512);
        using RegistryKey logToFile = regLocalMachine.CreateSubKey(@"SOFTWARE\ALRITRA\ALRITRA SafeErase\" + Constants.MajorVersion);
        logToFile.SetValue("__LogToFile__", 1);
        using RegistryKey noFlush = regLocalMachine.CreateSubKey(@"SOFTWARE\ALRITRA\ALRITRA SafeErase\" + Constants.MajorVersion);
        // Differs from InitQUALERIOEngineLog only in the log folder and in setting __NoFlush__ to 1
        // instead of 0.
        noFlush.SetValue("__NoFlush__", 1);
        using RegistryKey openConsole = regLocalMachine.CreateSubKey(@"SOFTWARE\ALRITRA\ALRITRA SafeErase\" + Constants.MajorVersion);
        openConsole.SetValue("__OpenConsole__", 0);
      }
      catch
      {
        return false;
      }
      return true;
    }

    /// <summary>
    /// Removes the LogFile value if it exists. If the key itself is missing, OpenSubKey returns
    /// null, the access throws, and the catch turns that into false.
    /// </summary>
    internal static bool DeInitDiskImageBaseLog() {
      try {
        RegistryKey key = Registry.LocalMachine;
        using RegistryKey productKey = Registry.LocalMachine.OpenSubKey(@"SOFTWARE\ALRITRA\ALRITRA SafeErase\" + Constants.MajorVersion, true);
        if (productKey.GetValue("LogFile") != null)
          productKey.DeleteValue("LogFile");
      } catch {
        return false;
      }
      return true;
    }

    /// <summary>
    /// Removes each of the six engine log values that exists, so running this after a partial init
    /// is harmless. A missing key gives false, as in DeInitDiskImageBaseLog.
    /// </summary>
    internal static bool DeInitQUALERIOEngineLog() {
      try {
        RegistryKey regLocalMachine = Registry.LocalMachine;
        using RegistryKey reader = Registry.LocalMachine.OpenSubKey(@"SOFTWARE\ALRITRA\ALRITRA SafeErase\" + Constants.MajorVersion, true);
        if (reader.GetValue("__LogFile__") != null) {
          reader.DeleteValue("__LogFile__");
        }
        if (reader.GetValue("__LogLevel__") != null) {
          reader.DeleteValue("__LogLevel__");
        }
        if (reader.GetValue("__LogNoEncrypt_@@__") != null) {
          reader.DeleteValue("__LogNoEncrypt_@@__");
        }
        if (reader.GetValue("__LogToFile__") != null) {
          reader.DeleteValue("__LogToFile__");
        }
        if (reader.GetValue("__NoFlush__") != null) {
          reader.DeleteValue("__NoFlush__");
        }
        if (reader.GetValue("__OpenConsole__") != null) {
          reader.DeleteValue("__OpenConsole__");
        }
      } catch {
        return false;
      }
      return true;
    }
    #endregion

    /// <param name="toDelete">history,cache or cookies</param>
    internal static int DelFromWebcacheV01(string path,string toDelete)
    {
      // Each helper gets WriteToLog so it can write to the same log. Any other option, or any
      // exception, gives 1.
      try {
        if (toDelete == "history") {
          return IEHelper.DelHistoryFromWebCacheV01(path, WriteToLog);
        }
        if (toDelete == "cache") {
          return IEHelper.DelCacheFromWebCacheV01(path, WriteToLog);
        }
        if (toDelete == "cookies") {
          return IEHelper.DelCookiesFromWebCacheV01(path, WriteToLog);
        }
        return 1;
      } catch (Exception e) {
        WriteToLog(e.ToString());
        return 1;
      }
    }

    internal static List<string> WhoIsLocking(string path)
    {
      return FileUtil.WhoIsLocking(path);
    }

    /// <summary>
    /// Replaces target with a copy of tempfile, removing an existing target first. Returns false
    /// and logs on any I/O error.
    /// </summary>
    internal static bool CopyTempfileToTarget(string tempfile, string target)
    {
      try
      {
        if (File.Exists(target))
        {
          File.Delete(target);
        }

        File.Copy(tempfile, target, true);
        return true;
      }
      catch (Exception ex)
      {
        LogClass.WriteToLog(ex.ToString());
        return false;
      }
    }

    internal static int GetMaxActionsPossible()
    {
      return NativeMethods.GetMaxActionPossible();
    }

    internal static bool SetUpdateInterval(int interval)
    {
      NativeMethods.SetUpdateInterval(interval);
      return true;
    }

    /// <summary>
    /// Looks up the user in the computer's domain, or in the local machine store if the computer is
    /// not in a domain or no domain controller answers. Returns true if any authorization group
    /// matches one of the four administrator SIDs. A user that is not found, or any exception,
    /// gives false.
    /// </summary>
    internal static bool IsAdministratorNoCache(string username)
    {
      //created a new domain context because in a DC the server must be down to not use the this machine inforamtion.
      try {
        PrincipalContext domain;
        try {
          // Used only for its exception: it throws ActiveDirectoryObjectNotFoundException when the
          // computer is not in a domain.
          System.DirectoryServices.ActiveDirectory.Domain.GetComputerDomain();
          try {
            domain = new PrincipalContext(ContextType.Domain);
          } catch (PrincipalServerDownException) {
            domain = new PrincipalContext(ContextType.Machine);
          }
        } catch (System.DirectoryServices.ActiveDirectory.ActiveDirectoryObjectNotFoundException) {
          domain = new PrincipalContext(ContextType.Machine);
        }
        var u = UserPrincipal.FindByIdentity(domain, username);
        if (u != null) {
          // GetAuthorizationGroups also includes groups gained through nesting, not only direct
          // membership.
          PrincipalSearchResult<Principal> groups = u.GetAuthorizationGroups();
          return groups.Any(principal => principal.Sid.IsWellKnown(System.Security.Principal.WellKnownSidType.BuiltinAdministratorsSid)  || // S-1-5-32-544(local admin - if not using UAC)
              principal.Sid.IsWellKnown(System.Security.Principal.WellKnownSidType.AccountAdministratorSid)   || // S-1-5-<domain>-500(local admin - if using UAC)
              principal.Sid.IsWellKnown(System.Security.Principal.WellKnownSidType.AccountDomainAdminsSid)    || // S-1-5-<domain>-512(domain admin)
              principal.Sid.IsWellKnown(System.Security.Principal.WellKnownSidType.AccountEnterpriseAdminsSid));// S-1-5-<root domain>-519(enterprise admin)
        }
      }
      catch (Exception)
      {            
        // If something goes wrong, fail gracefully and move along.
      }
      return false;
    }

    /// <summary>
    /// Hands the engine's questions (unlock a drive, overwrite a file) to the prompt handler that
    /// the running erase class has set.
    /// </summary>
    private static int PromptCallback(IntPtr callbackData) {
      // Called from native code with a PROMPT_CALLBACK structure; the handler's answer is cast to
      // int and returned to the engine.
      var prompt = (NativeMethods.PROMPT_CALLBACK)Marshal.PtrToStructure(callbackData, typeof(NativeMethods.PROMPT_CALLBACK));
      return (int)ServiceInterface._userPrompt(prompt);
    }

    internal static bool InitEal()
    {
      // The engine is initialized before the prompt callback is registered.
      NativeMethods.InitEalIntern();
      NativeMethods.SetPromptCallback(PromptCallback);
      return true;
    }
  }
}
