// Stand-in for the native erase engine "FunctionNative": its disk, region, free-space and
// unerase-analysis work. A "disk" is an image file and a "region" a byte range of it plus a
// folder standing for its mounted file system, as the device table (DeviceTable.cs) names them.
// No real disk or partition is opened; an image is never written beyond its current length.
//
// EraseDisk / EraseRegion (_DISKEARSE_CALLBACK): overwrite [0, image length) resp.
//   [offset, offset+length) pass by pass in 1 MiB blocks, Flush(true) after each pass, read the
//   last pass back (all methods but FastMethodNoVerify). Reports: progress (sector n of m, pass
//   n of m, iProgress, iTimeRemain, llTotalBytesA = bytes of the range) at most every update
//   interval - the first one at once - and bDone at the end. Analyse-only reads the range and
//   reports (pass 0 of 0) without writing. iRegionId is -1 for EraseDisk, the region number for
//   EraseRegion.
//   A region marked "inUse" is first put to the prompt handler (eSafeErasePromptLockVolume, see
//   Prompts.LockRegion), not in analyse-only. CancelProcessing (or no handler) leaves the region
//   alone: EraseRegion reports error 108 (ERROR_DRIVE_LOCKED) and returns false; EraseDisk then
//   writes nothing at all and reports 108 too. CancelAll stops like a user stop.
//   A user stop (callback 0, or CancelAll) is closed with one report bIsErrorOccurred with
//   dwWin32Error = dwSeError = 0, which DiskEraseCallBack takes as "aborted by the user".
// EraseFreespace (FREESPACEWIPING_CALLBACK): see EraseFreespace below.
// UneraseAnalyze (ANALYZE_CALLBACK): scans for file headers at 512-byte boundaries.

using System;
using System.Collections.Generic;
using System.IO;

namespace FunctionNative
{
    internal static class DiskEngine
    {
        #region EraseDisk and EraseRegion

        /// <summary>Reports of one disk or region run.</summary>
        private sealed class DiskRun
        {
            private readonly NativeMethods.EngineCallback _cb;
            private readonly Throttle _throttle = new Throttle();

            internal DiskRun(NativeMethods.EngineCallback cb, uint diskId, int regionId)
            {
                _cb = cb;
                DiskId = (int)diskId;
                RegionId = regionId;
                Meter = new WorkMeter(0);
            }

            internal int DiskId { get; }
            internal int RegionId { get; }
            internal WorkMeter Meter;
            internal long SectorTotal;
            internal long TotalBytes;
            internal int PassTotal;
            internal bool Stopped;

            private NativeMethods._DISKEARSE_CALLBACK New(long sectorCurr, int passCurr)
            {
                return new NativeMethods._DISKEARSE_CALLBACK
                {
                    iDiskId = DiskId,
                    iRegionId = RegionId,
                    iProgress = Meter.Percent,
                    iTimeRemain = Meter.SecondsLeft,
                    iPassCurr = passCurr,
                    iPassTotal = PassTotal,
                    llSectorCurr = sectorCurr,
                    llSectorTotal = SectorTotal,
                    llTotalBytesA = TotalBytes
                };
            }

            /// <summary>A progress report when due. False when the callback said stop.</summary>
            internal bool Progress(long sectorCurr, int passCurr)
            {
                if (!_throttle.Due()) return true;
                if (Callback.Send(_cb, New(sectorCurr, passCurr)) == 0) Stopped = true;
                return !Stopped;
            }

            internal void Error(uint win32Error)
            {
                NativeMethods._DISKEARSE_CALLBACK report = New(0, 0);
                report.bIsErrorOccurred = true;
                report.dwWin32Error = win32Error;
                Callback.Send(_cb, report);
            }

            /// <summary>The closing report of a user stop: an error with both codes 0.</summary>
            internal void UserStop()
            {
                Stopped = true;
                Error(Win32Error.Success);
            }

            internal bool Done()
            {
                NativeMethods._DISKEARSE_CALLBACK report = New(SectorTotal, PassTotal);
                report.bDone = true;
                report.iProgress = 100;
                report.iTimeRemain = 0;
                return Callback.Send(_cb, report) != 0;
            }
        }

        internal static bool EraseDisk(uint diskId, NativeMethods.ESafeEraseMethode method, bool analyseOnly, NativeMethods.EngineCallback cb, bool ignoreSsd)
        {
            var run = new DiskRun(cb, diskId, -1);
            DiskEntry disk = DeviceTable.Disk(diskId);
            if (disk == null)
            {
                run.Error(Win32Error.InvalidDrive);
                return false;
            }
            return EraseRange(run, disk, null, method, analyseOnly, ignoreSsd);
        }

        internal static bool EraseRegion(uint diskId, uint regionNumber, NativeMethods.ESafeEraseMethode method, bool analyseOnly, NativeMethods.EngineCallback cb, bool ignoreSsd)
        {
            var run = new DiskRun(cb, diskId, (int)regionNumber);
            DiskEntry disk = DeviceTable.Disk(diskId);
            if (disk == null)
            {
                run.Error(Win32Error.InvalidDrive);
                return false;
            }
            RegionEntry region = DeviceTable.RegionByNumber(disk, regionNumber);
            if (region == null)
            {
                run.Error(Win32Error.InvalidParameter);
                return false;
            }
            return EraseRange(run, disk, region, method, analyseOnly, ignoreSsd);
        }

        /// <summary>The byte range of the region (or of the whole disk) inside the image; false when it lies outside.</summary>
        private static bool RangeOf(DiskEntry disk, RegionEntry region, out long start, out long length)
        {
            long imageLength = disk.ImageLength;
            start = 0;
            length = imageLength;
            if (region == null) return true;
            if (region.Offset < 0 || region.Length <= 0 || region.Offset >= imageLength) return false;
            start = region.Offset;
            length = Math.Min(region.Offset + region.Length, imageLength) - start;
            return true;
        }

        private static bool EraseRange(DiskRun run, DiskEntry disk, RegionEntry region, NativeMethods.ESafeEraseMethode method, bool analyseOnly, bool ignoreSsd)
        {
            WipePass[] passes = WipeMethods.Passes(method);
            if (passes == null)
            {
                run.Error(Win32Error.InvalidParameter);
                return false;
            }
            passes = WipeMethods.ForItem(passes, disk.IsSsd, ignoreSsd);
            bool verify = WipeMethods.Verifies(method);
            if (!DeviceTable.IsSafeImage(disk.Image, out uint imageError))
            {
                run.Error(imageError);
                return false;
            }
            if (!RangeOf(disk, region, out long start, out long length))
            {
                run.Error(Win32Error.SectorNotFound);
                return false;
            }

            if (!analyseOnly)
            {
                var toLock = region == null ? disk.Regions : new List<RegionEntry> { region };
                foreach (RegionEntry inUse in toLock)
                {
                    if (!inUse.InUse) continue;
                    Prompts.LockDecision decision = Prompts.LockRegion((uint)run.DiskId, inUse);
                    if (decision == Prompts.LockDecision.SkipRegion)
                    {
                        run.Error(Win32Error.DriveLocked);
                        return false;
                    }
                    if (decision == Prompts.LockDecision.StopAll)
                    {
                        run.UserStop();
                        return false;
                    }
                }
            }

            uint bytesPerSector = Math.Max(1u, disk.BytesPerSector);
            run.SectorTotal = (length + bytesPerSector - 1) / bytesPerSector;
            run.TotalBytes = length;
            run.PassTotal = analyseOnly ? 0 : passes.Length;
            run.Meter = new WorkMeter(analyseOnly ? length : length * (passes.Length + (verify ? 1 : 0)));
            run.Meter.Start();
            var buffer = new byte[Overwriter.BlockSize];
            try
            {
                using (var image = new FileStream(disk.Image, FileMode.Open, analyseOnly ? FileAccess.Read : FileAccess.ReadWrite, FileShare.Read, 0))
                {
                    if (!run.Progress(0, analyseOnly ? 0 : 1))
                    {
                        run.UserStop();
                        return false;
                    }
                    if (analyseOnly)
                    {
                        image.Position = start;
                        long done = 0;
                        while (done < length)
                        {
                            int read = image.Read(buffer, 0, (int)Math.Min(buffer.Length, length - done));
                            if (read <= 0) break;
                            done += read;
                            run.Meter.Add(read);
                            if (!run.Progress(done / bytesPerSector, 0))
                            {
                                run.UserStop();
                                return false;
                            }
                        }
                    }
                    else
                    {
                        var readBuffer = new byte[Overwriter.BlockSize];
                        for (int p = 0; p < passes.Length; p++)
                        {
                            int pass = p + 1;
                            long done = 0;
                            Func<long, bool> afterBlock = n =>
                            {
                                done += n;
                                run.Meter.Add(n);
                                return run.Progress(done / bytesPerSector, pass);
                            };
                            var writer = new PassWriter(passes[p]);
                            if (!Overwriter.WritePass(image, start, length, writer, buffer, afterBlock))
                            {
                                run.UserStop();
                                return false;
                            }
                            if (p == passes.Length - 1 && verify)
                            {
                                done = 0;
                                if (!Overwriter.VerifyPass(image, start, length, writer, buffer, readBuffer, afterBlock, out bool same))
                                {
                                    run.UserStop();
                                    return false;
                                }
                                if (!same)
                                {
                                    run.Error(Win32Error.Crc);
                                    return false;
                                }
                            }
                        }
                    }
                }
            }
            catch (Exception ex) when (!Callback.Raised(ex))
            {
                run.Error(Win32Error.From(ex));
                return false;
            }
            run.Done();
            return true;
        }

        #endregion

        #region EraseFreespace

        /// <summary>Counters and reports of one free-space run; every report carries all current counters.</summary>
        private sealed class FreeSpaceRun
        {
            private readonly NativeMethods.EngineCallback _cb;
            private readonly Throttle _throttle = new Throttle();

            internal FreeSpaceRun(NativeMethods.EngineCallback cb, uint diskId, uint regionNumber)
            {
                _cb = cb;
                DiskId = (int)diskId;
                RegionId = (int)regionNumber;
                Meter = new WorkMeter(0);
            }

            internal int DiskId { get; }
            internal int RegionId { get; }
            internal WorkMeter Meter;
            internal bool Stopped;
            internal int PassCurr;
            internal int PassTotal;
            internal long TotalBytesA;
            internal long ClusterTipFileCurr;
            internal long ClusterTipFileTotal;
            internal string ClusterTipFileName;
            internal long FSRecordTotal;
            internal long FreeFSRecordCurr;
            internal long FreeFSRecordTotal;
            internal long FreeFSTotalBytesE;
            internal long FreeSpaceClusterCurr;
            internal long FreeSpaceClusterTotal;
            internal long FreeClusterTotalBytesE;

            private NativeMethods.FREESPACEWIPING_CALLBACK New(NativeMethods.EProcessingStep step)
            {
                return new NativeMethods.FREESPACEWIPING_CALLBACK
                {
                    eProcessStep = step,
                    iDiskId = DiskId,
                    iRegionId = RegionId,
                    iProgress = Meter.Percent,
                    iTimeRemain = Meter.SecondsLeft,
                    iPassCurr = PassCurr,
                    iPassTotal = PassTotal,
                    llFSRecordTotal = FSRecordTotal,
                    llClusterTipFileCurr = ClusterTipFileCurr,
                    llClusterTipFileTotal = ClusterTipFileTotal,
                    szClusterTipFileName = ClusterTipFileName,
                    llFreeClsuterTotalBytesE = FreeClusterTotalBytesE,
                    llFreeFSRecordCurr = FreeFSRecordCurr,
                    llFreeFSRecordTotal = FreeFSRecordTotal,
                    llFreeFSTotalBytesE = FreeFSTotalBytesE,
                    llFreeSpaceClusterCurr = FreeSpaceClusterCurr,
                    llFreeSpaceClusterTotal = FreeSpaceClusterTotal,
                    llTotalBytesA = TotalBytesA,
                    llTotalBytesE = Meter.Done
                };
            }

            private bool Send(NativeMethods.FREESPACEWIPING_CALLBACK report)
            {
                if (Stopped) return false;
                if (Callback.Send(_cb, report) == 0) Stopped = true;
                return !Stopped;
            }

            /// <summary>A report of the step (always sent); stepChange marks the start of a step.</summary>
            internal bool Report(NativeMethods.EProcessingStep step, bool stepChange)
            {
                NativeMethods.FREESPACEWIPING_CALLBACK report = New(step);
                report.bIsStepChange = stepChange ? 1 : 0;
                if (step == NativeMethods.EProcessingStep.eEraseFreeSpaceComplete)
                {
                    report.iProgress = 100;
                    report.iTimeRemain = 0;
                }
                return Send(report);
            }

            /// <summary>A progress report of the step when due, else a cancel-only poll.</summary>
            internal bool Tick(NativeMethods.EProcessingStep step)
            {
                if (_throttle.Due()) return Report(step, false);
                NativeMethods.FREESPACEWIPING_CALLBACK poll = New(step);
                poll.bCheckForCancelOnly = 1;
                return Send(poll);
            }

            internal void Error(uint win32Error, string name)
            {
                NativeMethods.FREESPACEWIPING_CALLBACK report = New(0);
                report.bIsErrorOccurred = 1;
                report.dwWin32Error = win32Error;
                report.szClusterTipFileName = name;
                Callback.Send(_cb, report);
            }
        }

        /// <summary>Bytes kept free on the host's file system when filling a region's folder.</summary>
        private const long HostReserve = 64L << 20;

        /// <summary>Largest temporary file written to fill the free space.</summary>
        private const long TempFileSize = 64L << 20;

        /// <summary>
        /// Free-space wiping of a region (its folder):
        ///   free space = region length - bytes of the files in its folder (recursive);
        ///   cluster tips (bIsDoClusterTips): eClusterTipFilesEnumerationStart (llClusterTipFileTotal),
        ///     eDeleteClusterTipFilesStart, eDeleteClusterTipFile per file (name, n of m),
        ///     eDeleteClusterTipFilesEnd. The slack after each file's last 4096-byte cluster is
        ///     only accounted, not written: the files stay byte for byte unchanged.
        ///   file-system records (bIsDoFsRecords): N = number of entries (files, folders, links)
        ///     in the folder, at least 1. FAT-like file systems: eEnumFreeFileSystemRecordsStart,
        ///     eEraseFatRecordsStart/Zero/Stop; others: eEnumMftRecords, eEraseMftRecordsStart/
        ///     Zero/Stop. The engine creates and deletes N empty files with long random names in
        ///     its temporary folder (reusing freed directory entries); llFreeFSRecordCurr/Total
        ///     count them, llFreeFSTotalBytesE = N * record size (32 FAT, 1024 otherwise).
        ///   free space (bIsDoFreeSpace): eFreeClusterSearchStart (llFreeSpaceClusterTotal = free
        ///     bytes / 4096), eEraseFreeClusterStart, eEraseFreeClusterZero progress (clusters n of
        ///     m, pass n of m), eEraseFreeClusterStop (llFreeClsuterTotalBytesE). Temporary files
        ///     of up to 64 MiB fill the free clusters in a temporary subfolder, overwritten pass by
        ///     pass (last pass read back), then deleted. Refused with 112 (disk full) when the
        ///     host's file system has less room than that plus 64 MiB.
        ///   eEraseFreeSpaceComplete (iProgress 100) at the end.
        /// Analyse-only reports the enumeration steps with their counts and the completion, and
        /// writes nothing. The temporary subfolder is removed also when stopped or on an error.
        /// </summary>
        internal static bool EraseFreespace(NativeMethods._ERASEFREESPACE_PARAM param, bool ignoreSsd)
        {
            var run = new FreeSpaceRun(param.cb, param.dwDiskId, param.dwRegionNumber);
            DiskEntry disk = DeviceTable.Disk(param.dwDiskId);
            if (disk == null)
            {
                run.Error(Win32Error.InvalidDrive, null);
                return false;
            }
            RegionEntry region = DeviceTable.RegionByNumber(disk, param.dwRegionNumber);
            if (region == null)
            {
                run.Error(Win32Error.InvalidParameter, null);
                return false;
            }
            WipePass[] passes = WipeMethods.Passes(param.sem);
            if (passes == null)
            {
                run.Error(Win32Error.InvalidParameter, null);
                return false;
            }
            passes = WipeMethods.ForItem(passes, disk.IsSsd, ignoreSsd);
            bool verify = WipeMethods.Verifies(param.sem);
            string folder = region.Folder;
            if (string.IsNullOrEmpty(folder) || !Directory.Exists(folder))
            {
                run.Error(Win32Error.PathNotFound, folder);
                return false;
            }
            bool analyseOnly = param.bAnalyzeOnly;
            if (!analyseOnly && region.InUse)
            {
                Prompts.LockDecision decision = Prompts.LockRegion(param.dwDiskId, region);
                if (decision == Prompts.LockDecision.SkipRegion)
                {
                    run.Error(Win32Error.DriveLocked, folder);
                    return false;
                }
                if (decision == Prompts.LockDecision.StopAll) return false;
            }

            // Survey of the folder: its files (cluster tips), entries (records) and free space.
            var entries = new List<WalkEntry>();
            var folders = new List<string>();
            FileWalker.Walk(folder, entries, folders);
            var files = new List<KeyValuePair<string, long>>();
            long used = 0;
            foreach (WalkEntry entry in entries)
            {
                if (entry.Error != 0 || entry.IsLink) continue;
                long size = FileWalker.SizeOf(entry.Path);
                files.Add(new KeyValuePair<string, long>(entry.Path, size));
                used += size;
            }
            long slackTotal = 0;
            foreach (KeyValuePair<string, long> file in files)
                slackTotal += Slack(file.Value);
            long records = Math.Max(1, entries.Count + folders.Count);
            int recordSize = region.IsFat ? 32 : 1024;
            long freeClusters = Math.Max(0, region.Length - used) / DeviceTable.ClusterSize;
            long fillBytes = freeClusters * DeviceTable.ClusterSize;

            long units = 0;
            if (param.bIsDoClusterTips) units += slackTotal + files.Count;
            if (param.bIsDoFsRecords) units += records * recordSize;
            if (param.bIsDoFreeSpace) units += fillBytes * (passes.Length + (verify ? 1 : 0));
            run.Meter = new WorkMeter(analyseOnly ? 0 : units);
            run.Meter.Start();
            run.TotalBytesA = (param.bIsDoClusterTips ? slackTotal : 0) + (param.bIsDoFsRecords ? records * recordSize : 0) + (param.bIsDoFreeSpace ? fillBytes : 0);
            run.PassTotal = analyseOnly ? 0 : passes.Length;

            if (!analyseOnly && param.bIsDoFreeSpace && !HostHasRoom(folder, fillBytes))
            {
                run.Error(Win32Error.DiskFull, folder);
                return false;
            }

            string tempFolder = null;
            try
            {
                if (!analyseOnly && (param.bIsDoFsRecords || param.bIsDoFreeSpace))
                {
                    tempFolder = Path.Combine(folder, "~SafeEraseFreeSpace." + FileWalker.RandomName(8));
                    Directory.CreateDirectory(tempFolder);
                }
                if (param.bIsDoClusterTips && !ClusterTips(run, files, analyseOnly)) return false;
                if (param.bIsDoFsRecords && !FileSystemRecords(run, region.IsFat, records, entries.Count + folders.Count, recordSize, tempFolder, analyseOnly)) return false;
                if (param.bIsDoFreeSpace && !FreeClusters(run, passes, verify, freeClusters, fillBytes, tempFolder, analyseOnly)) return false;
            }
            catch (Exception ex) when (!Callback.Raised(ex))
            {
                run.Error(Win32Error.From(ex), null);
                return false;
            }
            finally
            {
                if (tempFolder != null && !RemoveTempFolder(tempFolder))
                    run.Error(Win32Error.AccessDenied, tempFolder);
            }
            return run.Report(NativeMethods.EProcessingStep.eEraseFreeSpaceComplete, true);
        }

        /// <summary>Bytes between the file's end and the end of its last cluster.</summary>
        private static long Slack(long length)
        {
            long rest = length % DeviceTable.ClusterSize;
            return rest == 0 ? 0 : DeviceTable.ClusterSize - rest;
        }

        private static bool HostHasRoom(string folder, long bytes)
        {
            try
            {
                return bytes == 0 || new DriveInfo(folder).AvailableFreeSpace - HostReserve >= bytes;
            }
            catch
            {
                return true; // unknown: a full disk is then reported by the write itself
            }
        }

        private static bool RemoveTempFolder(string tempFolder)
        {
            try
            {
                if (Directory.Exists(tempFolder)) Directory.Delete(tempFolder, true);
                return true;
            }
            catch
            {
                return false;
            }
        }

        private static bool ClusterTips(FreeSpaceRun run, List<KeyValuePair<string, long>> files, bool analyseOnly)
        {
            run.ClusterTipFileTotal = files.Count;
            run.ClusterTipFileCurr = 0;
            if (!run.Report(NativeMethods.EProcessingStep.eClusterTipFilesEnumerationStart, true)) return false;
            if (analyseOnly) return true;
            if (!run.Report(NativeMethods.EProcessingStep.eDeleteClusterTipFilesStart, true)) return false;
            foreach (KeyValuePair<string, long> file in files)
            {
                run.ClusterTipFileCurr++;
                run.ClusterTipFileName = file.Key;
                run.Meter.Add(Slack(file.Value) + 1);
                if (!run.Report(NativeMethods.EProcessingStep.eDeleteClusterTipFile, false)) return false;
            }
            run.ClusterTipFileName = null;
            return run.Report(NativeMethods.EProcessingStep.eDeleteClusterTipFilesEnd, true);
        }

        private static bool FileSystemRecords(FreeSpaceRun run, bool fat, long records, long entriesInUse, int recordSize, string tempFolder, bool analyseOnly)
        {
            run.FreeFSRecordTotal = records;
            run.FreeFSRecordCurr = 0;
            run.FSRecordTotal = entriesInUse + records;
            if (!run.Report(fat ? NativeMethods.EProcessingStep.eEnumFreeFileSystemRecordsStart : NativeMethods.EProcessingStep.eEnumMftRecords, true)) return false;
            if (analyseOnly) return true;
            NativeMethods.EProcessingStep start = fat ? NativeMethods.EProcessingStep.eEraseFatRecordsStart : NativeMethods.EProcessingStep.eEraseMftRecordsStart;
            NativeMethods.EProcessingStep zero = fat ? NativeMethods.EProcessingStep.eEraseFatRecordsZero : NativeMethods.EProcessingStep.eEraseMftRecordsZero;
            NativeMethods.EProcessingStep stop = fat ? NativeMethods.EProcessingStep.eEraseFatRecordsStop : NativeMethods.EProcessingStep.eEraseMftRecordsStop;
            if (!run.Report(start, true)) return false;
            for (long i = 1; i <= records; i++)
            {
                string name = Path.Combine(tempFolder, FileWalker.RandomName(64));
                using (new FileStream(name, FileMode.CreateNew, FileAccess.Write, FileShare.None))
                {
                }
                File.Delete(name);
                run.FreeFSRecordCurr = i;
                run.FreeFSTotalBytesE = i * recordSize;
                run.Meter.Add(recordSize);
                if (!(i == records ? run.Report(zero, false) : run.Tick(zero))) return false;
            }
            return run.Report(stop, true);
        }

        private static bool FreeClusters(FreeSpaceRun run, WipePass[] passes, bool verify, long freeClusters, long fillBytes, string tempFolder, bool analyseOnly)
        {
            run.FreeSpaceClusterTotal = freeClusters;
            run.FreeSpaceClusterCurr = 0;
            if (analyseOnly) run.FreeClusterTotalBytesE = fillBytes;
            if (!run.Report(NativeMethods.EProcessingStep.eFreeClusterSearchStart, true)) return false;
            if (analyseOnly) return true;
            if (!run.Report(NativeMethods.EProcessingStep.eEraseFreeClusterStart, true)) return false;

            var tempFiles = new List<KeyValuePair<string, long>>();
            for (long left = fillBytes; left > 0; left -= TempFileSize)
                tempFiles.Add(new KeyValuePair<string, long>(Path.Combine(tempFolder, FileWalker.RandomName(12) + ".tmp"), Math.Min(TempFileSize, left)));

            var buffer = new byte[Overwriter.BlockSize];
            var readBuffer = new byte[Overwriter.BlockSize];
            for (int p = 0; p < passes.Length; p++)
            {
                run.PassCurr = p + 1;
                long donePass = 0;
                Func<long, bool> afterBlock = n =>
                {
                    donePass += n;
                    run.Meter.Add(n);
                    run.FreeSpaceClusterCurr = donePass / DeviceTable.ClusterSize;
                    return run.Tick(NativeMethods.EProcessingStep.eEraseFreeClusterZero);
                };
                foreach (KeyValuePair<string, long> temp in tempFiles)
                {
                    FileMode mode = p == 0 ? FileMode.CreateNew : FileMode.Open;
                    using (var stream = new FileStream(temp.Key, mode, FileAccess.ReadWrite, FileShare.None, 0))
                    {
                        var writer = new PassWriter(passes[p]);
                        if (!Overwriter.WritePass(stream, 0, temp.Value, writer, buffer, afterBlock)) return false;
                        if (p == passes.Length - 1 && verify)
                        {
                            Func<long, bool> afterRead = n =>
                            {
                                run.Meter.Add(n);
                                return run.Tick(NativeMethods.EProcessingStep.eEraseFreeClusterZero);
                            };
                            if (!Overwriter.VerifyPass(stream, 0, temp.Value, writer, buffer, readBuffer, afterRead, out bool same)) return false;
                            if (!same)
                            {
                                run.Error(Win32Error.Crc, temp.Key);
                                return false;
                            }
                        }
                    }
                }
                run.FreeSpaceClusterCurr = freeClusters;
                if (!run.Report(NativeMethods.EProcessingStep.eEraseFreeClusterZero, false)) return false;
            }
            foreach (KeyValuePair<string, long> temp in tempFiles)
                File.Delete(temp.Key);
            run.FreeClusterTotalBytesE = fillBytes;
            return run.Report(NativeMethods.EProcessingStep.eEraseFreeClusterStop, true);
        }

        #endregion

        #region UneraseAnalyze

        /// <summary>Whole disk instead of one region.</summary>
        private const uint WholeDisk = 0xFFFFFFFF;

        private const int HeaderStep = 512;

        /// <summary>
        /// Looks at every 512-byte boundary of the range for a file header (PDF, ZIP, JPEG, PNG,
        /// EXE = "MZ" with a "PE\0\0" header inside the sector). Each find is reported at once
        /// (szFilename "Sector n (KIND)", n = byte offset in the disk / bytes per sector; the
        /// running total in ullFoundCount); progress ticks (szFilename null) at most every update
        /// interval and one at 100 at the end. False for an unknown disk/region, an unreadable
        /// image or a stop.
        /// </summary>
        internal static bool UneraseAnalyze(uint diskId, uint regionNumber, NativeMethods.EngineCallback cb)
        {
            DiskEntry disk = DeviceTable.Disk(diskId);
            if (disk == null) return false;
            RegionEntry region = null;
            if (regionNumber != WholeDisk)
            {
                region = DeviceTable.RegionByNumber(disk, regionNumber);
                if (region == null) return false;
            }
            if (!DeviceTable.IsSafeImage(disk.Image, out uint _)) return false;
            if (!RangeOf(disk, region, out long start, out long length)) return false;
            long end = start + length;
            uint bytesPerSector = Math.Max(1u, disk.BytesPerSector);
            var throttle = new Throttle();
            ulong found = 0;
            var buffer = new byte[Overwriter.BlockSize];
            try
            {
                using (var image = new FileStream(disk.Image, FileMode.Open, FileAccess.Read, FileShare.ReadWrite, 0))
                {
                    long position = (start + HeaderStep - 1) / HeaderStep * HeaderStep;
                    while (position < end)
                    {
                        image.Position = position;
                        int count = image.ReadAtLeast(buffer, (int)Math.Min(buffer.Length, end - position), false);
                        if (count <= 0) break;
                        for (int offset = 0; offset < count; offset += HeaderStep)
                        {
                            string kind = Recognise(buffer, offset, Math.Min(HeaderStep, count - offset));
                            if (kind == null) continue;
                            found++;
                            string name = "Sector " + ((position + offset) / bytesPerSector) + " (" + kind + ")";
                            if (!SendAnalyze(cb, name, Percent(position + offset - start, length), found)) return false;
                        }
                        position += count;
                        if (throttle.Due() && !SendAnalyze(cb, null, Percent(position - start, length), found)) return false;
                    }
                }
            }
            catch (Exception ex) when (!Callback.Raised(ex))
            {
                return false;
            }
            return SendAnalyze(cb, null, 100, found);
        }

        private static int Percent(long done, long total)
        {
            return total <= 0 ? 100 : (int)Math.Min(100, done * 100 / total);
        }

        private static bool SendAnalyze(NativeMethods.EngineCallback cb, string name, int progress, ulong found)
        {
            return Callback.Send(cb, new NativeMethods.ANALYZE_CALLBACK { szFilename = name, iProgress = progress, ullFoundCount = found }) != 0;
        }

        /// <summary>The kind of file whose header starts at data[offset], or null.</summary>
        private static string Recognise(byte[] data, int offset, int count)
        {
            if (count >= 4 && data[offset] == (byte)'%' && data[offset + 1] == (byte)'P' && data[offset + 2] == (byte)'D' && data[offset + 3] == (byte)'F')
                return "PDF";
            if (count >= 4 && data[offset] == (byte)'P' && data[offset + 1] == (byte)'K' && data[offset + 2] == 0x03 && data[offset + 3] == 0x04)
                return "ZIP";
            if (count >= 3 && data[offset] == 0xFF && data[offset + 1] == 0xD8 && data[offset + 2] == 0xFF)
                return "JPEG";
            if (count >= 4 && data[offset] == 0x89 && data[offset + 1] == (byte)'P' && data[offset + 2] == (byte)'N' && data[offset + 3] == (byte)'G')
                return "PNG";
            if (count >= 0x40 && data[offset] == (byte)'M' && data[offset + 1] == (byte)'Z')
            {
                int peOffset = BitConverter.ToInt32(data, offset + 0x3C);
                if (peOffset >= 0x40 && peOffset <= count - 4 && data[offset + peOffset] == (byte)'P' && data[offset + peOffset + 1] == (byte)'E'
                    && data[offset + peOffset + 2] == 0 && data[offset + peOffset + 3] == 0)
                    return "EXE";
            }
            return null;
        }

        #endregion
    }
}
