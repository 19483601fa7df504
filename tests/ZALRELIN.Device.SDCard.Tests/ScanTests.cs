/*
 * Scans generated cards through the recovery service that the device connection offers. It checks
 * which manager receives each file and that the engine's copies match the originals. It also
 * checks which engine scan types each ScanRecoverType selects and that a missing card folder
 * fails.
 */
using System.IO;
using System.Linq;
using Xunit;
using ZALRELIN.Configuration;
using ZALRELIN.Conversion;
using ZALRELIN.Device.SDCard;
using ZALRELIN.Tasks;

namespace ZALRELIN.Device.SDCard.Tests
{
    public class ScanTests
    {
        [Fact]
        public void ScanHandsEachKindOfFileToItsManagerAndTheEngineCopiesThem()
        {
            string card = TestSupport.MakeCard();
            SDCardDevice device = TestSupport.OpenDevice(card, ScanRecoverType.DeleteScan);
            IMobileDevice host = device;
            IMobileResManager[] managers = { host.PhotoManager, host.MusicManager, host.VideoManager, host.AppDocumentManager };
            foreach (IMobileResManager manager in managers)
            {
                // The managers are loaded before the scan, since CheckLoad keeps items only in
                // managers that are loaded.
                Assert.True(manager.Load(null, null).WaitDone());
            }
            IRecoveryManager recovery = (IRecoveryManager)host.Connection.GetService(typeof(IRecoveryManager));
            IAsyncTask scan = recovery.RawScan(RawScanType.All, RawScanFileType.All, null, null);
            scan.Start();

            Assert.True(scan.WaitDone());
            Assert.Equal(100, scan.Progress);
            foreach (IMobileResManager manager in managers)
            {
                manager.CheckLoad(PurposeOfPrepareLoad.Open, null, null);
            }

            IBaseMedia[] photos = device.PhotoManager.Folders.RecoveryFolder.Items.ToArray();
            IBaseMedia[] songs = host.MusicManager.Musics.ToArray();
            IBaseMedia[] videos = ((VideoFolderList)device.VideoManager.Folders).RecoveryFolder.Items.ToArray();
            IAppDocumentItem app = Assert.Single(host.AppDocumentManager.Apps);
            IBaseMedia[] documents = app.Documents.ToArray();
            // Only a.png and b.jpg are expected, so small.jpg, the 100-byte file at the card root,
            // is not among the photos.
            Assert.Equal(new[] { "a.png", "b.jpg" }, photos.Select(p => p.FileName).OrderBy(n => n));
            Assert.Equal(new[] { MediaCategoryType.PngImage, MediaCategoryType.JpgImage },
                         photos.OrderBy(p => p.FileName).Select(p => ((Photo)p).Category));
            Assert.Equal("song.mp3", Assert.Single(songs).FileName);
            Assert.Equal("clip.mp4", Assert.Single(videos).FileName);
            Assert.Equal("notes.doc", Assert.Single(documents).FileName);
            // The document path stays relative to the card root and uses forward slashes.
            Assert.Equal("Documents/notes.doc", documents[0].Path);

            // Same order as found below: photos by name, then the song, the video and the
            // document.
            string[] originals = { "DCIM/a.png", "DCIM/b.jpg", "Music/song.mp3", "Movies/clip.mp4", "Documents/notes.doc" };
            IBaseMedia[] found = photos.OrderBy(p => p.FileName).Concat(songs).Concat(videos).Concat(documents).ToArray();
            for (int i = 0; i < found.Length; i++)
            {
                byte[] original = File.ReadAllBytes(Path.Combine(card, originals[i]));
                Assert.Equal(original.Length, found[i].Size);
                Assert.Equal(FileValidLevel.Good, found[i].FileValid);
                Assert.False(found[i].IsDeleted);

                string copy = TestSupport.CopyOf(device, found[i]);
                // The copies may still be being written after the scan task ends, so each is
                // polled until it exists at full length. The path is the failure message if the
                // wait times out.
                Assert.True(TestSupport.WaitFor(() => File.Exists(copy) && new FileInfo(copy).Length == original.Length), copy);
                Assert.Equal(original, File.ReadAllBytes(copy));
            }
        }

        /// <summary>
        /// Each case gives the FAT and EXT scan type numbers the engine is expected to receive for
        /// one ScanRecoverType.
        /// </summary>
        [Theory]
        [InlineData(ScanRecoverType.DeleteScan, 2, 1)]
        [InlineData(ScanRecoverType.AllScan, 0, 0)]
        [InlineData(ScanRecoverType.SeniorScan, 1, 0)]
        public void EachScanTypeAsksTheEngineForItsFatAndExtScanTypes(ScanRecoverType scanType, int fatType, int extType)
        {
            bool succeeded;
            // An empty card folder is enough, since only the engine calls are checked.
            TestSupport.Scan(TestSupport.NewFolder("card"), scanType, out succeeded);

            Assert.True(succeeded);
            string logFolder = Path.Combine(BaseConfig.MyAppDataPath, "SDCardlog");
            string[] recoveryLog = File.ReadAllLines(Path.Combine(logFolder, "WSAndroidRecoveryLib.log"));
            string[] sdCardLog = File.ReadAllLines(Path.Combine(logFolder, "WsSdCardRecover.log"));
            // The logs gather lines from every scan in the run, so only the last matching line
            // belongs to this scan.
            Assert.Equal("WsAndroidRL_SetFatSdCardScanType_v2 type=" + fatType, recoveryLog.Last(l => l.Contains("SetFatSdCardScanType")));
            Assert.Equal("WsAndroidRL_SetExtSdCardScanType_v2 type=" + extType, recoveryLog.Last(l => l.Contains("SetExtSdCardScanType")));
            // The file type value is the same in every case.
            Assert.Equal("WsAndroidRL_SetScanFileType_v2 type=15", recoveryLog.Last(l => l.Contains("SetScanFileType")));
            Assert.Equal("WSSDREC_SetFatSdCardScanType type=" + fatType, sdCardLog.Last(l => l.Contains("SetFatSdCardScanType")));
            Assert.Equal("WSSDREC_SetExtSdCardScanType type=" + extType, sdCardLog.Last(l => l.Contains("SetExtSdCardScanType")));
            // Each earlier scan's session is released before the next is made: only the last one is live.
            Assert.Equal(sdCardLog.Count(l => l.StartsWith("WSSDREC_InitRecovery")) - 1,
                         sdCardLog.Count(l => l.StartsWith("WSSDREC_UnInitRecovery")));
        }

        [Fact]
        public void AScanOfAFolderThatDoesNotExistFails()
        {
            bool succeeded;
            SDCardDevice device = TestSupport.Scan(Path.Combine(TestSupport.Root, "no-such-card"), ScanRecoverType.DeleteScan, out succeeded);

            // The failure is reported through WaitDone's result, and no photos are added.
            Assert.False(succeeded);
            Assert.Equal(0, device.PhotoManager.PhotoCount);
        }
    }
}
