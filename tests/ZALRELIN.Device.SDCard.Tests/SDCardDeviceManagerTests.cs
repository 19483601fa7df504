using System;
using System.Collections.Concurrent;
using System.IO;
using Xunit;
using ZALRELIN.Device.SDCard;

namespace ZALRELIN.Device.SDCard.Tests
{
    public class SDCardDeviceManagerTests
    {
        private static void MakeDisk(string blockFolder, string disk, bool removable)
        {
            Directory.CreateDirectory(Path.Combine(blockFolder, disk, disk + "1"));
            File.WriteAllText(Path.Combine(blockFolder, disk, "removable"), removable ? "1\n" : "0\n");
            File.WriteAllText(Path.Combine(blockFolder, disk, disk + "1", "partition"), "1\n");
        }

        [Fact]
        public void ARemovableDiskWithAMountedPartitionComesAndGoes()
        {
            string blockFolder = Environment.GetEnvironmentVariable("SYSTEM_MANAGEMENT_BLOCK_DIR");
            string mountsFile = Environment.GetEnvironmentVariable("SYSTEM_MANAGEMENT_MOUNTS_FILE");
            BlockingCollection<string> inserted = new BlockingCollection<string>();
            BlockingCollection<string> removed = new BlockingCollection<string>();
            SDCardListChangedEventHandler onInserted = drive => inserted.Add(drive);
            SDCardListChangedEventHandler onRemoved = drive => removed.Add(drive);
            SDCardDeviceManager.SDCardInserted += onInserted;
            SDCardDeviceManager.SDCardRemoved += onRemoved;
            try
            {
                // Both partitions are mounted, but only sdx is marked removable below. "\040" is
                // the mounts-table escape for a space.
                File.WriteAllText(mountsFile, "/dev/sdy1 /data ext4 rw 0 0\n/dev/sdx1 /media/my\\040card vfat rw 0 0\n");
                MakeDisk(blockFolder, "sdy", false);
                MakeDisk(blockFolder, "sdx", true);

                string card;
                // Detection is not immediate, so the event is awaited for up to ten seconds.
                Assert.True(inserted.TryTake(out card, 10000));
                // The reported drive is the unescaped mount point with a trailing backslash added.
                Assert.Equal("/media/my card\\", card);
                Assert.Equal(new[] { card }, SDCardDeviceManager.SDCards);

                Directory.Delete(Path.Combine(blockFolder, "sdx"), true);

                string gone;
                Assert.True(removed.TryTake(out gone, 10000));
                Assert.Equal(card, gone);
                Assert.Empty(SDCardDeviceManager.SDCards);
                // No further insert was raised during the test.
                Assert.Empty(inserted);
            }
            finally
            {
                // The events are static, so the handlers are removed. The block folder is deleted
                // so that later tests start with no disks.
                SDCardDeviceManager.SDCardInserted -= onInserted;
                SDCardDeviceManager.SDCardRemoved -= onRemoved;
                Directory.Delete(blockFolder, true);
            }
        }
    }
}
