/*
 * Exercises the media managers and their items on a folder opened as a card: playlist editing and
 * saving, committing each kind of item, loading, the load-before-save rule and the storage
 * figures. Several tests call WaitDone on tasks that were never started and rely on it to run the
 * work inline.
 */
using System;
using System.Collections.Generic;
using System.IO;
using Xunit;
using ZALRELIN.Conversion;
using ZALRELIN.Device.SDCard;
using ZALRELIN.Tasks;

namespace ZALRELIN.Device.SDCard.Tests
{
    public class ManagerTests
    {
        /// <summary>
        /// xUnit makes a new class instance for each test, so each test gets a fresh device with
        /// its own save folder.
        /// </summary>
        private readonly SDCardDevice device = TestSupport.OpenDevice(TestSupport.NewFolder("card"), ScanRecoverType.DeleteScan);

        [Fact]
        public void PlaylistsAddFindRemoveAndSave()
        {
            IPlaylists playlists = this.device.MusicManager.Playlists;
            IPlaylist mix = playlists.Add("Mix");
            IPlaylist other = playlists.Add("Other");
            // Adding an existing name returns the same playlist rather than a second one, so the
            // count stays at two.
            Assert.Same(mix, playlists.Add("Mix"));
            Assert.Equal(2, playlists.Count);

            IPlaylistItem first = mix.Items.Add("1.mp3");
            IPlaylistItem second = mix.Items.Add("2.mp3");
            Assert.Equal("1.mp3", first.MediaId);
            Assert.Same(second, mix.Items.FindById(second.Id));
            Assert.True(mix.Items.RemoveById(first.Id));
            // A second removal of the same id reports false instead of throwing.
            Assert.False(mix.Items.RemoveById(first.Id));
            Assert.Null(mix.Items.FindById(first.Id));
            Assert.Equal(1, mix.Items.Count);

            IAsyncTask save = playlists.Save(null, null);
            // Save hands back a task that has not run yet.
            Assert.False(save.IsCompleted);
            save.Start();
            Assert.True(save.WaitDone());

            // Every playlist, including the untouched "Other", is expected to be committed after
            // the save.
            foreach (Playlist playlist in (Playlists)playlists)
            {
                Assert.Equal(DataItemState.Commited, playlist.ItemState);
                Assert.False(playlist.IsNeedSave);
            }
        }

        [Fact]
        public void SaveCommitsEachKindOfItemAndReportsIt()
        {
            PhotoFolder photoFolder = this.device.PhotoManager.Folders.RecoveryFolder;
            // Adding the photo through the folder's Items marks the folder Modified, which the
            // assertion below confirms before any save.
            Photo photo = (Photo)photoFolder.Items.Add(TestSupport.Media("1.jpg", File_Type.File_Photo, 5000, "a.jpg"));
            Music music = (Music)this.device.MusicManager.AddScanMedia(TestSupport.Media("2.mp3", File_Type.File_Audio, 10, "b.mp3"));
            VideoFolder videoFolder = new VideoFolder(this.device.VideoManager, "/clips", MediaFolderCategory.Library);
            Video video = new Video(videoFolder);
            Assert.Equal(DataItemState.Modified, photoFolder.ItemState);

            List<object> reported = new List<object>();
            SyncItemCompletedHandler report = (sender, e) => reported.Add(e.Item);
            // Each save is created and waited on before the next is made, so the handler sees the
            // items in this order. The final assertion depends on that order matching the items
            // array.
            Func<IAsyncTask>[] saves = { () => photoFolder.Save(report, null), () => photo.Save(report, null), () => music.Save(report, null),
                                         () => videoFolder.Save(report, null), () => video.Save(report, null) };
            DataItem[] items = { photoFolder, photo, music, videoFolder, video };
            for (int i = 0; i < saves.Length; i++)
            {
                Assert.True(saves[i]().WaitDone());
                Assert.Equal(DataItemState.Commited, items[i].ItemState);
            }
            // The handler gets one report per save, each naming the item that save committed.
            Assert.Equal(new object[] { photoFolder, photo, music, videoFolder, video }, reported);
        }

        [Fact]
        public void LoadEndsLoadedAndCheckLoadKeepsOnlyALoadedManagersItems()
        {
            // A second device that is never loaded, to contrast with this.device.
            SDCardDevice unloaded = TestSupport.OpenDevice(TestSupport.NewFolder("card"), ScanRecoverType.DeleteScan);
            IMobileResManager[] managers = { this.device.PhotoManager, this.device.MusicManager, this.device.VideoManager, this.device.AppDocumentManager };
            IMobileResManager[] unloadedManagers = { unloaded.PhotoManager, unloaded.MusicManager, unloaded.VideoManager, unloaded.AppDocumentManager };
            // After loading, the photo manager is expected to end in DataSynced and the other
            // three in Loaded.
            SyncState[] loaded = { SyncState.DataSynced, SyncState.Loaded, SyncState.Loaded, SyncState.Loaded };
            for (int i = 0; i < managers.Length; i++)
            {
                AddOneItem(unloaded, i);
                // On a manager that was never loaded, CheckLoad is expected to drop the item just
                // added, leaving none.
                unloadedManagers[i].CheckLoad(PurposeOfPrepareLoad.Open, null, null);
                Assert.Equal(0, ItemCount(unloaded, i));

                Assert.True(managers[i].Load(null, null).WaitDone());
                Assert.Equal(loaded[i], managers[i].SyncState);
                Assert.Equal(1, managers[i].SyncVersion);
                AddOneItem(this.device, i);
                // After Load, the same CheckLoad keeps the added item.
                managers[i].CheckLoad(PurposeOfPrepareLoad.Open, null, null);
                Assert.Equal(1, ItemCount(this.device, i));
            }
        }

        /// <summary>
        /// Adds one scanned file to the manager picked by index (0 photo, 1 music, 2 video,
        /// anything else documents) with the matching file type.
        /// </summary>
        private static void AddOneItem(SDCardDevice device, int manager)
        {
            File_Type[] types = { File_Type.File_Photo, File_Type.File_Audio, File_Type.File_Video, File_Type.File_Document };
            ScanMedia media = TestSupport.Media("1.bin", types[manager], 5000, "a.bin");
            switch (manager)
            {
                case 0: device.PhotoManager.AddScanMedia(media); break;
                case 1: device.MusicManager.AddScanMedia(media); break;
                case 2: device.VideoManager.AddScanMedia(media); break;
                default: device.AppDocumentManager.AddScanMedia(media); break;
            }
        }

        /// <summary>
        /// Counts the items of the manager picked by index, using the same numbering as AddOneItem.
        /// Documents hang under an app, so no app means zero.
        /// </summary>
        private static int ItemCount(SDCardDevice device, int manager)
        {
            switch (manager)
            {
                case 0: return device.PhotoManager.PhotoCount;
                case 1: return device.MusicManager.Musics.Count;
                case 2: return device.VideoManager.VideoCount;
                default: return device.AppDocumentManager.Apps.Count == 0 ? 0 : device.AppDocumentManager.Apps[0].Documents.Count;
            }
        }

        [Fact]
        public void PrepareSaveLoadsOnceAndRejectsOtherPurposes()
        {
            Func<PurposeOfPrepareSave, IAsyncTask>[] prepareSaves =
            {
                p => this.device.PhotoManager.PrepareSave(p, null, null),
                p => this.device.MusicManager.PrepareSave(p, null, null),
                p => this.device.VideoManager.PrepareSave(p, null, null),
            };
            // The purpose each manager accepts is Open for photos, AddItem for music and Save for
            // video. refused pairs each manager with a purpose it rejects.
            PurposeOfPrepareSave[] taken = { PurposeOfPrepareSave.Open, PurposeOfPrepareSave.AddItem, PurposeOfPrepareSave.Save };
            PurposeOfPrepareSave[] refused = { PurposeOfPrepareSave.AddItem, PurposeOfPrepareSave.Open, PurposeOfPrepareSave.Open };
            IMobileResManager[] managers = { this.device.PhotoManager, this.device.MusicManager, this.device.VideoManager };

            for (int i = 0; i < prepareSaves.Length; i++)
            {
                // The first accepted call loads the manager, raising SyncVersion to one.
                Assert.True(prepareSaves[i](taken[i]).WaitDone());
                Assert.Equal(1, managers[i].SyncVersion);

                IAsyncTask again = prepareSaves[i](taken[i]);
                // A second call returns a task that is already completed, and SyncVersion stays at
                // one, so the manager does not load again.
                Assert.True(again.IsCompleted);
                Assert.True(again.WaitDone());
                Assert.Equal(1, managers[i].SyncVersion);

                // A rejected purpose throws ArgumentOutOfRangeException from the call itself,
                // before any task is returned.
                Assert.Throws<ArgumentOutOfRangeException>(() => prepareSaves[i](refused[i]));
            }
        }

        [Fact]
        public void StorageInfosLoadTheFiguresOfTheDriveThatHoldsTheScanSavePath()
        {
            IStorageSpaceInfos infos = ((IMobileDevice)this.device).StorageInfos;

            Assert.True(infos.Load(null, null).WaitDone());

            // All three entries (Memory, Card and ExternalCard) are expected to describe the drive
            // that holds the scan save path.
            DriveInfo drive = new DriveInfo(this.device.ScanSavePath);
            foreach (IStorageSpaceInfo info in new[] { infos.Memory, infos.Card, infos.ExternalCard })
            {
                Assert.Equal(drive.TotalSize, info.Total);
                Assert.Equal(info.Total, info.Used + info.Available);
                // Free space can change between the device's reading and this one, so Available
                // only has to be within 64 MiB (67,108,864 bytes) of the drive's figure.
                Assert.InRange(info.Available, drive.AvailableFreeSpace - 64 * 1024 * 1024, drive.AvailableFreeSpace + 64 * 1024 * 1024);
            }
        }
    }
}
