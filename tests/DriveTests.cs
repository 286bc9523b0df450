/*
 * Builds disk image files and mounted-volume folders and describes them in a JSON device table
 * named by the SAFEERASE_DEVICE_TABLE environment variable. It then runs disk, region and
 * free-space erasure on them through EraseDisk and FreeSpaceWiping. xUnit makes a new instance for
 * each test, so the constructor resets the run, hooks the report and progress events into two
 * lists and sets the free-space options, and Dispose unhooks them. Results are judged by reading
 * the image bytes back and by the collected events.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.Json;
using FunctionNano;
using FunctionNative;
using SafeEraseResources;
using Xunit;

namespace SafeErase.Tests
{
    /// <summary>
    /// Erasing drives and partitions and wiping free space on the engine stand-in's device table:
    /// image files stand for the disks, folders for the mounted file systems.
    /// </summary>
    public class DriveTests : IDisposable
    {
        /// <summary>
        /// Fill byte for every image; a byte still equal to it was not overwritten.
        /// </summary>
        private const int Pattern = 0xA5;
        private readonly string _folder = TestEnvironment.NewFolder();
        /// <summary>
        /// Filled from engine events that may arrive on worker threads, hence the locks in Report
        /// and Progress.
        /// </summary>
        private readonly List<InsertItemsIntoReportEventArgs> _reported = new List<InsertItemsIntoReportEventArgs>();
        private readonly List<ExecutionEventArgs> _progress = new List<ExecutionEventArgs>();

        public DriveTests()
        {
            TestEnvironment.ResetRun();
            ServiceInterface.InitInterface();
            SettingClass.CbLockVolume = "AlwaysAsk";
            // All three free-space options on; the test that needs them off replaces this
            // parameter.
            FreeSpaceWipingTask.Parameter = new FreeSpaceWipingTask.FreeSpaceWipingParameter { EraseFreeSpace = true, EraseClusterTips = true, EraseMFTRecords = true };
            EraseDisk.InsertItemsIntoReport += Report;
            EraseDisk.DiskEraseChangedState += Progress;
            FreeSpaceWiping.InsertItemsIntoReport += Report;
            FreeSpaceWiping.FreeSpaceWipingChangedState += Progress;
        }

        public void Dispose()
        {
            EraseDisk.InsertItemsIntoReport -= Report;
            EraseDisk.DiskEraseChangedState -= Progress;
            FreeSpaceWiping.InsertItemsIntoReport -= Report;
            FreeSpaceWiping.FreeSpaceWipingChangedState -= Progress;
            // Removes the table name and repeats the call CreateDisks makes after naming a table,
            // so later tests do not start from this test's disks.
            Environment.SetEnvironmentVariable("SAFEERASE_DEVICE_TABLE", null);
            ManagedMethods.GetDrivesAndRegions(false, false, true, false);
            TestEnvironment.ResetRun();
        }

        private void Report(object sender, InsertItemsIntoReportEventArgs e)
        {
            lock (_reported) _reported.Add(e);
        }

        private void Progress(object sender, ExecutionEventArgs e)
        {
            lock (_progress) _progress.Add(e);
        }

        /// <summary>
        /// One disk image per entry filled with the pattern, each with one region over its second
        /// MiB whose folder holds a file; the engine is pointed at them.
        /// </summary>
        private void CreateDisks(int count, int megabytes = 4, bool inUse = false)
        {
            var disks = new List<object>();
            for (int i = 0; i < count; i++)
            {
                string image = Path.Combine(_folder, "disk" + i + ".img");
                // megabytes << 20 is the size in bytes: the default 4 gives 4,194,304 bytes, all
                // set to the pattern.
                File.WriteAllBytes(image, Enumerable.Repeat((byte)Pattern, megabytes << 20).ToArray());
                string mounted = Directory.CreateDirectory(Path.Combine(_folder, "volume" + i)).FullName;
                // A 5000-byte file that the free-space test expects to survive unchanged.
                TestEnvironment.NewFile(mounted, "keep.txt", 5000);
                // Each region starts at 1 MiB (1 << 20 = 1,048,576) and is 1 MiB long, so it
                // covers bytes 1,048,576 to 2,097,151 of its image. Disk i gets letter 'E' + i,
                // which is E for the first disk and F for the second.
                disks.Add(new
                {
                    vendor = "ACME", product = "Disk " + i, serial = "SN-" + i, image, busType = 4, diskType = 0,
                    regions = new[] { new { number = 0, letter = ((char)('E' + i)).ToString(), fileSystem = "NTFS", offset = 1 << 20, length = 1 << 20, folder = mounted, inUse } }
                });
            }
            string table = Path.Combine(_folder, "devices.json");
            // The anonymous objects serialize with their property names as written, giving one
            // object that holds a disks array.
            File.WriteAllText(table, JsonSerializer.Serialize(new { disks }));
            Environment.SetEnvironmentVariable("SAFEERASE_DEVICE_TABLE", table);
            // Called with the third argument true once the table is named; the tests themselves
            // read the drives with all four arguments false.
            ManagedMethods.GetDrivesAndRegions(false, false, true, false);
        }

        private static byte[] Image(int disk, string folder) => File.ReadAllBytes(Path.Combine(folder, "disk" + disk + ".img"));

        /// <summary>
        /// True when a sector of the image still holds nothing but the pattern.
        /// </summary>
        private static bool HoldsPattern(byte[] image) => image.Chunk(512).Any(sector => sector.All(b => b == Pattern));

        /// <summary>
        /// Replaces the task's whole selection with the given objects, adding the objects
        /// themselves rather than their names.
        /// </summary>
        private static void Select(BaseTask task, IEnumerable<XmlFileSystemObject> objects)
        {
            task.UserSelectedFileSystemObjects.Clear();
            foreach (XmlFileSystemObject obj in objects) task.UserSelectedFileSystemObjects.Add(obj);
        }

        [Fact]
        public void DrivesAndRegionsComeFromTheEngine()
        {
            CreateDisks(1);

            // With one disk the table must yield exactly one Disk object carrying serial SN-0, the
            // 4 MiB size and region id -1, plus one 1 MiB region mounted as E:\.
            List<XmlFileSystemObject> all = ManagedMethods.GetDrivesAndRegions(false, false, false, false);

            XmlFileSystemObject disk = Assert.Single(all, o => o.ObjectType == XmlFileSystemObjectType.Disk);
            Assert.Equal(("SN-0", 4L << 20, XmlBusType.ebtLegacy, -1), (disk.SerialNumber, disk.Size, disk.BusType, disk.RegionId));
            XmlFileSystemObject region = Assert.Single(ManagedMethods.GetRegionsOfDisk(disk.DiskId));
            Assert.Equal(("E:\\", "NTFS", 1L << 20, "SN-0"), (region.ObjectMnemonicName, region.FileSystem, region.Size, region.SerialNumber));
            Assert.Equal(new[] { region }, PartitionModel.GetPartitionCollection(true, true));
            DiskEraseTask.Instance.UserSelectedFileSystemObjects.Clear();
            // The lower-case "e:" must match the region named E:\, and "Q:" matches nothing, so
            // only the region ends up selected.
            DiskEraseTask.Instance.AddObjectNamesToSelectedObjects(new[] { "e:", "Q:" });
            Assert.Equal(new[] { region }, DiskEraseTask.Instance.UserSelectedFileSystemObjects);
            // A disk without serial number, a region without drive letter.
            Assert.False(new XmlFileSystemObject(string.Empty, XmlFileSystemObjectType.Disk) { DiskId = disk.DiskId }.Equals(disk));
            Assert.False(new XmlFileSystemObject(string.Empty, XmlFileSystemObjectType.Region).Contains(new XmlFileSystemObject("E:\\a.txt", XmlFileSystemObjectType.File)));
        }

        [Fact]
        public void ErasingADiskOverwritesTheWholeImage()
        {
            CreateDisks(1);
            Select(DiskEraseTask.Instance, ManagedMethods.GetDrivesAndRegions(false, false, false, false).Where(o => o.ObjectType == XmlFileSystemObjectType.Disk));

            EraseDisk.StartProcessing(DiskEraseTask.Instance, NativeMethods.ESafeEraseMethode.FastMethod, false);

            // HoldsPattern splits the 4 MiB image into 8192 sectors of 512 bytes; false means no
            // sector is still made up wholly of the fill byte.
            Assert.False(HoldsPattern(Image(0, _folder)));
            InsertItemsIntoReportEventArgs erased = Assert.Single(_reported);
            Assert.Contains("(SN-0)", erased.ObjectName);
            Assert.Equal(Strings.SecurelyDeleted, erased.Result);
            Assert.Contains(_progress, e => e.DatagridViewLogRowMessage == string.Format(Strings.DiskErased, "ACME Disk 0 (Disk 0)"));
        }

        [Fact]
        public void ErasingARegionOverwritesOnlyItsBytes()
        {
            CreateDisks(1);
            Select(DiskEraseTask.Instance, ManagedMethods.GetRegionsOfDisk(0));

            EraseDisk.StartProcessing(DiskEraseTask.Instance, NativeMethods.ESafeEraseMethode.Zeroes, false);

            byte[] image = Image(0, _folder);
            // Bytes 0 to 1,048,575 and from 2,097,152 to the end keep the pattern; only the
            // region's 1 MiB between them must be zero.
            Assert.All(image.Take(1 << 20).Concat(image.Skip(2 << 20)), b => Assert.Equal(Pattern, b));
            Assert.All(image.Skip(1 << 20).Take(1 << 20), b => Assert.Equal(0, b));
        }

        [Fact]
        public void AnInUseRegionIsErasedOnlyWhenTheUserUnlocksIt()
        {
            // The region is marked in use, and the test expects an unlock question, which Answer
            // replies to through MessageChannel.
            CreateDisks(1, inUse: true);
            Select(DiskEraseTask.Instance, ManagedMethods.GetRegionsOfDisk(0));
            MessageChannel.QuestionEvent += Answer;
            try
            {
                // Ignore must leave the image untouched and the region reported without the
                // securely-deleted result.
                _answer = Strings.Ignore;
                EraseDisk.StartProcessing(DiskEraseTask.Instance, NativeMethods.ESafeEraseMethode.Zeroes, false);
                Assert.All(Image(0, _folder), b => Assert.Equal(Pattern, b));
                Assert.Contains(_reported, e => e.Result != Strings.SecurelyDeleted);

                // Yes lets the second run, on the same selection, zero the region.
                _answer = Strings.Yes;
                EraseDisk.StartProcessing(DiskEraseTask.Instance, NativeMethods.ESafeEraseMethode.Zeroes, false);
                Assert.All(Image(0, _folder).Skip(1 << 20).Take(1 << 20), b => Assert.Equal(0, b));
            }
            finally
            {
                MessageChannel.QuestionEvent -= Answer;
            }
        }

        /// <summary>
        /// Read by Answer, so it has to be set before each StartProcessing.
        /// </summary>
        private string _answer;

        private void Answer(object sender, MessageChannel.QuestionEventArgs e)
        {
            // Any question other than the unlock prompt fails the test here.
            Assert.Equal(Strings.UnlockDrive, e.QuestionParameters.Caption);
            MessageChannel.SendAnswer(_answer);
        }

        [Fact]
        public void TwoDisksAreErasedByTwoWorkersAndAStopEndsBoth()
        {
            // Larger images and the Gutmann method are used here; the test needs progress from
            // both disks before the stop takes effect.
            CreateDisks(2, megabytes: 32);
            Select(DiskEraseTask.Instance, ManagedMethods.GetDrivesAndRegions(false, false, false, false).Where(o => o.ObjectType == XmlFileSystemObjectType.Disk));
            // Subscribed after Progress, so by the time StopWhenBothRun runs, the current event is
            // already in _progress.
            EraseDisk.DiskEraseChangedState += StopWhenBothRun;

            try
            {
                EraseDisk.StartProcessing(DiskEraseTask.Instance, NativeMethods.ESafeEraseMethode.GutmannMethod, false);
            }
            finally
            {
                EraseDisk.DiskEraseChangedState -= StopWhenBothRun;
            }

            // Both disk ids 0 and 1 must have reported progress, yet no disk may be reported
            // erased or reach 100 percent.
            Assert.Equal(new[] { 0, 1 }, _progress.Select(e => e.DiskId).Distinct().OrderBy(id => id));
            Assert.DoesNotContain(_reported, e => e.Result == Strings.SecurelyDeleted);
            Assert.DoesNotContain(_progress, e => e.ProgressInPercent == 100);
        }

        private void StopWhenBothRun(object sender, ExecutionEventArgs e)
        {
            lock (_progress)
            {
                // Counted under the same lock Progress takes; once two distinct disk ids have been
                // seen, the stop flag is raised.
                if (_progress.Select(p => p.DiskId).Distinct().Count() == 2) MessageChannel.StopProcessingRequested = true;
            }
        }

        [Fact]
        public void WipingFreeSpaceLeavesTheFilesAndNoTemporaryFile()
        {
            CreateDisks(1);
            string volume = Path.Combine(_folder, "volume0");
            // The file's bytes before the wipe, compared afterwards to show that wiping free space
            // did not change it.
            byte[] kept = File.ReadAllBytes(Path.Combine(volume, "keep.txt"));
            Select(FreeSpaceWipingTask.Instance, ManagedMethods.GetRegionsOfDisk(0));

            FreeSpaceWiping.StartProcessing(FreeSpaceWipingTask.Instance, NativeMethods.ESafeEraseMethode.FastMethod, false);

            // Only keep.txt may remain, so any file the wipe created to fill the free space must
            // have been removed.
            Assert.Equal(new[] { Path.Combine(volume, "keep.txt") }, Directory.GetFileSystemEntries(volume));
            Assert.Equal(kept, File.ReadAllBytes(Path.Combine(volume, "keep.txt")));
            Assert.Contains(_reported, e => e.Result == Strings.FreeSpaceErased);
        }

        [Fact]
        public void WithoutAnyOfTheThreeOptionsTheRegionIsIgnored()
        {
            CreateDisks(1);
            // Overrides the constructor's parameter with every option off.
            FreeSpaceWipingTask.Parameter = new FreeSpaceWipingTask.FreeSpaceWipingParameter { EraseFreeSpace = false, EraseClusterTips = false, EraseMFTRecords = false };
            Select(FreeSpaceWipingTask.Instance, ManagedMethods.GetRegionsOfDisk(0));

            FreeSpaceWiping.StartProcessing(FreeSpaceWipingTask.Instance, NativeMethods.ESafeEraseMethode.FastMethod, false);

            // The region still produces exactly one report, and its result is
            // WillBeIgnoredOnClean.
            Assert.Equal(Strings.WillBeIgnoredOnClean, Assert.Single(_reported).Result);
        }
    }
}
