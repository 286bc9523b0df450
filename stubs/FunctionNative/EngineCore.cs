// Stand-in for the native erase engine "FunctionNative": the parts its runs share.
//  - Callback: marshals a report struct, calls the engine callback, frees the struct again.
//  - EngineSettings / Throttle / WorkMeter: update interval, progress and time estimates.
//  - WipeMethods / PassWriter / Overwriter: the passes of each method and writing them.
//  - Win32Error: the Win32 codes the engine reports, and how exceptions map to them.
//  - Prompts: the prompt handler (SetPromptCallback) and the lock-volume dialogue.
//  - FileWalker: enumerates a folder without following links.
//  - Licensing: always refuses.
// No Windows API is called here.

using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Runtime.InteropServices;
using System.Security;
using System.Security.Cryptography;
using System.Threading;

namespace FunctionNative
{
    /// <summary>Marshals one report and hands it to the callback.</summary>
    internal static class Callback
    {
        private const string Marker = "FunctionNative.ThrownByCallback";

        /// <summary>
        /// StructureToPtr into AllocHGlobal memory, call cb, then DestroyStructure and FreeHGlobal.
        /// A null callback counts as "go on" (1). An exception thrown by the callback is marked
        /// (see Raised) and leaves the engine call unchanged; the engine only cleans up.
        /// </summary>
        internal static int Send<T>(NativeMethods.EngineCallback cb, T report) where T : struct
        {
            if (cb == null) return 1;
            IntPtr buffer = Marshal.AllocHGlobal(Marshal.SizeOf<T>());
            bool filled = false;
            try
            {
                Marshal.StructureToPtr(report, buffer, false);
                filled = true;
                try
                {
                    return cb(buffer);
                }
                catch (Exception ex)
                {
                    try
                    {
                        ex.Data[Marker] = true;
                    }
                    catch
                    {
                        // an exception without writable Data is passed on unmarked
                    }
                    throw;
                }
            }
            finally
            {
                if (filled) Marshal.DestroyStructure<T>(buffer);
                Marshal.FreeHGlobal(buffer);
            }
        }

        /// <summary>True for an exception that a callback threw (the engine's error handling lets it pass).</summary>
        internal static bool Raised(Exception ex)
        {
            return ex.Data.Contains(Marker);
        }
    }

    /// <summary>Engine-wide settings.</summary>
    internal static class EngineSettings
    {
        private static int _updateInterval = 250;

        /// <summary>Minimum milliseconds between two progress reports (SetUpdateInterval).</summary>
        internal static int UpdateInterval
        {
            get { return Volatile.Read(ref _updateInterval); }
            set { Volatile.Write(ref _updateInterval, Math.Max(0, value)); }
        }
    }

    /// <summary>Says when the next progress report is due (UpdateInterval since the last one).</summary>
    internal sealed class Throttle
    {
        private readonly Stopwatch _clock = Stopwatch.StartNew();
        private long _last = -1;

        internal bool Due()
        {
            long now = _clock.ElapsedMilliseconds;
            if (_last >= 0 && now - _last < EngineSettings.UpdateInterval) return false;
            _last = now;
            return true;
        }
    }

    /// <summary>Counts done work against the total; gives percent and seconds left from the measured throughput.</summary>
    internal sealed class WorkMeter
    {
        private readonly Stopwatch _clock = new Stopwatch();
        private long _total;
        private long _done;

        internal WorkMeter(long total)
        {
            _total = Math.Max(0, total);
        }

        internal long Done { get { return _done; } }

        /// <summary>Starts measuring the throughput (the first written byte counts from here).</summary>
        internal void Start()
        {
            if (!_clock.IsRunning) _clock.Start();
        }

        internal void Add(long units)
        {
            _done += Math.Max(0, units);
            if (_done > _total) _total = _done;
        }

        internal int Percent
        {
            get
            {
                if (_total <= 0) return 0;
                return (int)Math.Min(100, _done * 100 / _total);
            }
        }

        /// <summary>Seconds left at the throughput measured so far; 0 during the first second.</summary>
        internal int SecondsLeft
        {
            get
            {
                double seconds = _clock.Elapsed.TotalSeconds;
                if (_done <= 0 || seconds < 1.0) return 0; // no estimate before one second of measurement
                double left = (_total - _done) / (_done / seconds);
                return (int)Math.Min(int.MaxValue, Math.Ceiling(left));
            }
        }
    }

    /// <summary>One overwrite pass: a repeated byte pattern, or random data when Pattern is null.</summary>
    internal sealed class WipePass
    {
        internal WipePass(byte[] pattern)
        {
            Pattern = pattern;
        }

        internal byte[] Pattern { get; }

        internal bool IsRandom { get { return Pattern == null; } }
    }

    /// <summary>The stand-in's own table of passes per method (the same counts as FunctionNano's Constants.MethodCycles).</summary>
    internal static class WipeMethods
    {
        private static readonly WipePass Random = new WipePass(null);

        private static WipePass P(params byte[] pattern)
        {
            return new WipePass(pattern);
        }

        /// <summary>The passes of the method; null for an unknown method.</summary>
        internal static WipePass[] Passes(NativeMethods.ESafeEraseMethode method)
        {
            switch (method)
            {
                case NativeMethods.ESafeEraseMethode.Zeroes:
                    return new[] { P(0x00) };
                case NativeMethods.ESafeEraseMethode.FastMethodNoVerify:
                    return new[] { Random };
                case NativeMethods.ESafeEraseMethode.FastMethod:
                    return new[] { P(0x00), P(0xFF), Random };
                case NativeMethods.ESafeEraseMethode.SecureMethod:
                    return new[] { P(0x00), P(0xFF), Random, P(0x00), P(0xFF), Random };
                case NativeMethods.ESafeEraseMethode.GostMethod:
                    // DoD-style: zeros, ones, random; a fixed character; zeros, ones, random.
                    return new[] { P(0x00), P(0xFF), Random, P(0x96), P(0x00), P(0xFF), Random };
                case NativeMethods.ESafeEraseMethode.GutmannMethod:
                    return Gutmann();
                default:
                    return null;
            }
        }

        /// <summary>Gutmann: 4 random passes, 27 fixed patterns, 4 random passes.</summary>
        private static WipePass[] Gutmann()
        {
            var passes = new List<WipePass> { Random, Random, Random, Random };
            passes.Add(P(0x55));
            passes.Add(P(0xAA));
            passes.Add(P(0x92, 0x49, 0x24));
            passes.Add(P(0x49, 0x24, 0x92));
            passes.Add(P(0x24, 0x92, 0x49));
            for (int nibble = 0; nibble < 16; nibble++)
                passes.Add(P((byte)(nibble * 0x11)));
            passes.Add(P(0x92, 0x49, 0x24));
            passes.Add(P(0x49, 0x24, 0x92));
            passes.Add(P(0x24, 0x92, 0x49));
            passes.Add(P(0x6D, 0xB6, 0xDB));
            passes.Add(P(0xB6, 0xDB, 0x6D));
            passes.Add(P(0xDB, 0x6D, 0xB6));
            passes.AddRange(new[] { Random, Random, Random, Random });
            return passes.ToArray();
        }

        /// <summary>Every method but FastMethodNoVerify reads the last pass back.</summary>
        internal static bool Verifies(NativeMethods.ESafeEraseMethode method)
        {
            return method != NativeMethods.ESafeEraseMethode.FastMethodNoVerify;
        }

        /// <summary>
        /// Solid-state wear: an item on an SSD (list prefix '^', or a disk with iDiskType 2)
        /// gets only the method's last pass, unless the caller passed ignoreSSD = true.
        /// </summary>
        internal static WipePass[] ForItem(WipePass[] passes, bool onSsd, bool ignoreSSD)
        {
            if (!onSsd || ignoreSSD || passes.Length <= 1) return passes;
            return new[] { passes[passes.Length - 1] };
        }
    }

    /// <summary>Produces the bytes of one pass; random passes are reproducible for the read-back check.</summary>
    internal sealed class PassWriter
    {
        private readonly WipePass _pass;
        private readonly int _seed;
        private Random _random;

        internal PassWriter(WipePass pass)
        {
            _pass = pass;
            _seed = RandomNumberGenerator.GetInt32(int.MaxValue);
            Restart();
        }

        /// <summary>Starts the pass's byte sequence again from its first byte.</summary>
        internal void Restart()
        {
            _random = _pass.IsRandom ? new Random(_seed) : null;
        }

        /// <summary>Fills buffer[0..count) with the bytes at position (from the start of the pass).</summary>
        internal void Fill(byte[] buffer, int count, long position)
        {
            if (_pass.IsRandom)
            {
                _random.NextBytes(buffer.AsSpan(0, count));
                return;
            }
            byte[] pattern = _pass.Pattern;
            if (pattern.Length == 1)
            {
                buffer.AsSpan(0, count).Fill(pattern[0]);
                return;
            }
            // One period from the pattern, then copies of whole periods in doubling chunks.
            int phase = (int)(position % pattern.Length);
            int filled = Math.Min(count, pattern.Length);
            for (int i = 0; i < filled; i++)
                buffer[i] = pattern[(phase + i) % pattern.Length];
            for (; filled < count; filled *= 2)
                buffer.AsSpan(0, Math.Min(filled, count - filled)).CopyTo(buffer.AsSpan(filled));
        }
    }

    /// <summary>Writes or reads back one pass over a byte range of an open stream, block by block.</summary>
    internal static class Overwriter
    {
        internal const int BlockSize = 1 << 20;

        /// <summary>
        /// Overwrites [start, start+length) with the pass; calls afterBlock(bytes) after each block
        /// and stops when it returns false. Flush(true) at the end and on a stop. True when done.
        /// </summary>
        internal static bool WritePass(FileStream stream, long start, long length, PassWriter writer, byte[] buffer, Func<long, bool> afterBlock)
        {
            writer.Restart();
            stream.Position = start;
            long done = 0;
            try
            {
                while (done < length)
                {
                    int count = (int)Math.Min(buffer.Length, length - done);
                    writer.Fill(buffer, count, done);
                    stream.Write(buffer, 0, count);
                    done += count;
                    if (!afterBlock(count)) return false;
                }
                return true;
            }
            finally
            {
                stream.Flush(true);
            }
        }

        /// <summary>
        /// Reads [start, start+length) back and compares it with the pass's bytes. same is false at
        /// the first difference. Returns false when afterBlock asked to stop.
        /// </summary>
        internal static bool VerifyPass(FileStream stream, long start, long length, PassWriter writer, byte[] expected, byte[] actual, Func<long, bool> afterBlock, out bool same)
        {
            writer.Restart();
            stream.Position = start;
            long done = 0;
            same = true;
            while (done < length)
            {
                int count = (int)Math.Min(expected.Length, length - done);
                writer.Fill(expected, count, done);
                stream.ReadExactly(actual, 0, count);
                if (!expected.AsSpan(0, count).SequenceEqual(actual.AsSpan(0, count)))
                {
                    same = false;
                    return true;
                }
                done += count;
                if (!afterBlock(count)) return false;
            }
            return true;
        }
    }

    /// <summary>The Win32 codes the engine reports, and the mapping of .NET exceptions to them.</summary>
    internal static class Win32Error
    {
        internal const uint Success = 0;
        internal const uint FileNotFound = 2;
        internal const uint PathNotFound = 3;
        internal const uint AccessDenied = 5;
        internal const uint InvalidDrive = 15;
        internal const uint WriteProtect = 19;
        internal const uint Crc = 23;
        internal const uint SectorNotFound = 27;
        internal const uint GenFailure = 31;
        internal const uint SharingViolation = 32;
        internal const uint NotSupported = 50;
        internal const uint InvalidParameter = 87;
        internal const uint DriveLocked = 108;
        internal const uint DiskFull = 112;
        internal const uint AlreadyExists = 183;
        internal const uint FilenameTooLong = 206;

        /// <summary>
        /// Win32 code for an exception: HRESULTs 0x8007xxxx carry it (Windows); on other systems
        /// .NET puts the errno into HResult, which is mapped here (EAGAIN from a FileShare.None
        /// lock = sharing violation, ENOSPC = disk full, ...).
        /// </summary>
        internal static uint From(Exception ex)
        {
            if (ex is FileNotFoundException) return FileNotFound;
            if (ex is DirectoryNotFoundException) return PathNotFound;
            if (ex is UnauthorizedAccessException || ex is SecurityException) return AccessDenied;
            if (ex is PathTooLongException) return FilenameTooLong;
            if (ex is EndOfStreamException) return Crc;
            uint hr = (uint)ex.HResult;
            if ((hr & 0xFFFF0000u) == 0x80070000u) return hr & 0xFFFFu;
            if (ex is IOException && !OperatingSystem.IsWindows())
            {
                switch (ex.HResult)
                {
                    case 1: // EPERM
                    case 13: // EACCES
                        return AccessDenied;
                    case 2: // ENOENT
                        return FileNotFound;
                    case 11: // EAGAIN / EWOULDBLOCK on Linux: the file is locked by another handle
                    case 16: // EBUSY
                        return SharingViolation;
                    case 28: // ENOSPC
                    case 122: // EDQUOT
                        return DiskFull;
                    case 30: // EROFS
                        return WriteProtect;
                    case 36: // ENAMETOOLONG
                        return FilenameTooLong;
                    case 17: // EEXIST
                        return AlreadyExists;
                }
                if (OperatingSystem.IsMacOS() && ex.HResult == 35) return SharingViolation; // EWOULDBLOCK
            }
            return GenFailure;
        }
    }

    /// <summary>The prompt handler set by SetPromptCallback, and the questions the engine asks it.</summary>
    internal static class Prompts
    {
        private static NativeMethods.EngineCallback _handler;

        internal static void SetHandler(NativeMethods.EngineCallback handler)
        {
            Volatile.Write(ref _handler, handler);
        }

        /// <summary>Asks the handler; without one (or on an answer that is no member) the given default.</summary>
        internal static NativeMethods.ESafeErasePromptAnswer Ask(NativeMethods.ESafeErasePrompt reason, int diskId, int regionId, string path,
            NativeMethods.ESafeErasePromptAnswer withoutHandler)
        {
            NativeMethods.EngineCallback handler = Volatile.Read(ref _handler);
            if (handler == null) return withoutHandler;
            var question = new NativeMethods.PROMPT_CALLBACK
            {
                iPromptReason = reason,
                iDiskId = diskId,
                iRegionId = regionId,
                szFilepath = path
            };
            var answer = (NativeMethods.ESafeErasePromptAnswer)Callback.Send(handler, question);
            return Enum.IsDefined(answer) ? answer : withoutHandler;
        }

        internal enum LockDecision
        {
            /// <summary>Not in use, or taken offline: go on.</summary>
            Go,
            /// <summary>CancelProcessing (or no handler): leave this region alone.</summary>
            SkipRegion,
            /// <summary>CancelAll: stop the whole run.</summary>
            StopAll
        }

        /// <summary>
        /// A region marked "inUse" in the device table must be locked first: asks
        /// eSafeErasePromptLockVolume (iDiskId, iRegionId = region number, szFilepath = its folder).
        /// TakeOfflineAndContinue goes on; Retry re-reads the device table after a short wait and,
        /// if the region is still in use, asks again; CancelAll stops; anything else skips the region.
        /// </summary>
        internal static LockDecision LockRegion(uint diskId, RegionEntry region)
        {
            RegionEntry current = region;
            while (current != null && current.InUse)
            {
                var answer = Ask(NativeMethods.ESafeErasePrompt.eSafeErasePromptLockVolume, (int)diskId, current.Number,
                    current.Folder ?? string.Empty, NativeMethods.ESafeErasePromptAnswer.eSafeErasePromptAnswerCancelProcessing);
                switch (answer)
                {
                    case NativeMethods.ESafeErasePromptAnswer.eSafeErasePromptAnswerTakeOfflineAndContinue:
                        return LockDecision.Go;
                    case NativeMethods.ESafeErasePromptAnswer.eSafeErasePromptAnswerRetry:
                        Thread.Sleep(200);
                        DeviceTable.Refresh();
                        current = DeviceTable.RegionByNumber(DeviceTable.Disk(diskId), (uint)current.Number);
                        break;
                    case NativeMethods.ESafeErasePromptAnswer.eSafeErasePromptAnswerCancelAll:
                    case NativeMethods.ESafeErasePromptAnswer.Abort:
                        return LockDecision.StopAll;
                    default:
                        return LockDecision.SkipRegion;
                }
            }
            return LockDecision.Go;
        }
    }

    /// <summary>One entry found below a folder.</summary>
    internal sealed class WalkEntry
    {
        internal string Path;
        /// <summary>A symbolic link or other reparse point: removed as itself, never followed or overwritten.</summary>
        internal bool IsLink;
        /// <summary>Non-zero when the entry (a folder) could not be listed.</summary>
        internal uint Error;
    }

    /// <summary>Lists a folder tree without following links.</summary>
    internal static class FileWalker
    {
        /// <summary>True for symbolic links, junctions and other reparse points.</summary>
        internal static bool IsLink(string path)
        {
            try
            {
                return (File.GetAttributes(path) & FileAttributes.ReparsePoint) != 0;
            }
            catch
            {
                return false;
            }
        }

        /// <summary>
        /// Files and links below folder (links to folders are not entered), in a stable order;
        /// folders collects the subfolders deepest first (folder itself not included).
        /// </summary>
        internal static void Walk(string folder, List<WalkEntry> files, List<string> folders)
        {
            string[] subfolders;
            string[] entries;
            try
            {
                entries = Directory.GetFiles(folder);
                subfolders = Directory.GetDirectories(folder);
            }
            catch (Exception ex)
            {
                files.Add(new WalkEntry { Path = folder, Error = Win32Error.From(ex) });
                return;
            }
            Array.Sort(entries, StringComparer.Ordinal);
            Array.Sort(subfolders, StringComparer.Ordinal);
            foreach (string file in entries)
                files.Add(new WalkEntry { Path = file, IsLink = IsLink(file) });
            foreach (string sub in subfolders)
            {
                if (IsLink(sub))
                {
                    files.Add(new WalkEntry { Path = sub, IsLink = true });
                    continue;
                }
                Walk(sub, files, folders);
                folders.Add(sub);
            }
        }

        /// <summary>Length of a file; 0 when it can't be read (gone meanwhile).</summary>
        internal static long SizeOf(string file)
        {
            try
            {
                return new FileInfo(file).Length;
            }
            catch
            {
                return 0;
            }
        }

        /// <summary>Sum of the lengths of the regular files below folder (0 when it is missing).</summary>
        internal static long BytesBelow(string folder)
        {
            if (string.IsNullOrEmpty(folder) || !Directory.Exists(folder)) return 0;
            var files = new List<WalkEntry>();
            Walk(folder, files, new List<string>());
            long total = 0;
            foreach (WalkEntry entry in files)
            {
                if (entry.Error != 0 || entry.IsLink) continue;
                total += SizeOf(entry.Path);
            }
            return total;
        }

        /// <summary>A random file name of the given length (lower-case letters and digits).</summary>
        internal static string RandomName(int length)
        {
            const string chars = "abcdefghijklmnopqrstuvwxyz0123456789";
            var name = new char[length];
            for (int i = 0; i < length; i++)
                name[i] = chars[RandomNumberGenerator.GetInt32(chars.Length)];
            return new string(name);
        }
    }

    /// <summary>The engine's licensing part: there is no licence, and nothing makes one.</summary>
    internal static class Licensing
    {
        /// <summary>Edition value meaning "no edition installed".</summary>
        internal const int NoEdition = 0;

        /// <summary>Edition a valid licence would install (FunctionNano's QUALERIO_PRO_EDITION); never granted here.</summary>
        internal const int LicensedEdition = 1;

        /// <summary>Always refuses.</summary>
        internal static bool CheckForRegistration(ref NativeTypes.REGISTRATIONDATA data)
        {
            data.pbCanContinue = false;
            data.pbIsTrial = false;
            data.lbTrialDaysLeft = 0;
            return false;
        }

        /// <summary>The edition comes with the licence; CheckForRegistration grants none, so NoEdition.</summary>
        internal static int InstalledEdition()
        {
            var data = new NativeTypes.REGISTRATIONDATA();
            bool licensed = CheckForRegistration(ref data) && data.pbCanContinue;
            return licensed ? LicensedEdition : NoEdition;
        }
    }
}
