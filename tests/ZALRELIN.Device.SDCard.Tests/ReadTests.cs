/*
 * Scans one generated card once with AllScan and checks that the results read back correctly. Get
 * copies each kind of file exactly, and Open fetches a video and a document whose copies were
 * removed. Thumbnails come out as JPEGs of the asked size, and reads fail once both a file and its
 * copy are gone.
 */
using System;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using Xunit;
using ZALRELIN.Device.SDCard;
using ZALRELIN.Tasks;

namespace ZALRELIN.Device.SDCard.Tests
{
    /// <summary>
    /// One card scanned once for the reading tests.
    /// </summary>
    public class ScannedCard
    {
        /// <summary>
        /// The card is built and scanned in the constructor. xUnit creates this fixture once and
        /// shares it with every test in ReadTests, so the tests see each other's changes to the
        /// card and the save folder.
        /// </summary>
        public ScannedCard()
        {
            bool succeeded;
            this.Card = TestSupport.MakeCard();
            this.Device = TestSupport.Scan(this.Card, ScanRecoverType.AllScan, out succeeded);
            Assert.True(succeeded);
        }

        internal SDCardDevice Device { get; private set; }

        public string Card { get; private set; }

        internal IBaseMedia Photo(string name)
        {
            // Single throws unless exactly one recovered photo has the name.
            return this.Device.PhotoManager.Folders.RecoveryFolder.Items.Single(p => p.FileName == name);
        }

        internal IBaseMedia Song
        {
            get { return ((IMobileDevice)this.Device).MusicManager.Musics.Single(); }
        }

        internal IBaseMedia Video
        {
            get { return ((VideoFolderList)this.Device.VideoManager.Folders).RecoveryFolder.Items.Single(); }
        }

        internal IBaseMedia Document
        {
            get { return this.Device.AppDocumentManager.Apps.Single().Documents.Single(); }
        }
    }

    public class ReadTests : IClassFixture<ScannedCard>
    {
        private readonly ScannedCard scanned;

        public ReadTests(ScannedCard scanned)
        {
            this.scanned = scanned;
        }

        [Fact]
        public void GetCopiesEachKindOfFileOutByteForByte()
        {
            IBaseMedia[] media = { this.scanned.Photo("a.png"), this.scanned.Song, this.scanned.Video, this.scanned.Document };
            string[] originals = { "DCIM/a.png", "Music/song.mp3", "Movies/clip.mp4", "Documents/notes.doc" };
            for (int i = 0; i < media.Length; i++)
            {
                MemoryConsumer consumer = new MemoryConsumer();
                SyncResult result = SyncResult.Failed;

                // Get is never started here, so WaitDone runs it. The handler's result and the
                // bytes written to the consumer are checked against the original file on the card.
                Assert.True(media[i].Get(consumer, (sender, e) => result = e.Result, null).WaitDone());

                Assert.Equal(SyncResult.Ok, result);
                Assert.Equal(File.ReadAllBytes(Path.Combine(this.scanned.Card, originals[i])), consumer.Data);
            }
        }

        [Fact]
        public async Task OpenGivesTheBytesOfAVideoAndADocumentNotYetFetched()
        {
            IBaseMedia[] media = { this.scanned.Video, this.scanned.Document };
            string[] originals = { "Movies/clip.mp4", "Documents/notes.doc" };
            for (int i = 0; i < media.Length; i++)
            {
                string copy = TestSupport.CopyOf(this.scanned.Device, media[i]);
                // The engine's copy is waited for and then deleted, and the download state is
                // reset to None. The media then looks not yet fetched, so Open has to get the
                // bytes again.
                Assert.True(TestSupport.WaitFor(() => File.Exists(copy)));
                File.Delete(copy);
                ((IScanMedia)media[i]).DownloadLocalType = DownloadStateType.None;

                IBaseMedia file = media[i];
                // Open runs on the thread pool so that WaitAsync can fail the test after 30
                // seconds instead of hanging on it.
                Task<Stream> open = Task.Run(() => file.Open(FileStreamAccess.Read, FileOptions.None));
                using (Stream stream = await open.WaitAsync(TimeSpan.FromSeconds(30)))
                using (MemoryStream data = new MemoryStream())
                {
                    Assert.NotNull(stream);
                    stream.CopyTo(data);
                    Assert.Equal(File.ReadAllBytes(Path.Combine(this.scanned.Card, originals[i])), data.ToArray());
                }
            }
        }

        [Fact]
        public void AThumbnailIsAJpegOfTheSizeAskedForAndFailsForAFileThatIsNotAnImage()
        {
            MemoryConsumer thumbnail = new MemoryConsumer();
            IPhoto photo = (IPhoto)this.scanned.Photo("a.png");

            Assert.True(photo.GetThumbnail(thumbnail, new Size(40, 30), null, null).WaitDone());

            using (Image image = Image.FromStream(new MemoryStream(thumbnail.Data)))
            {
                Assert.Equal(ImageFormat.Jpeg, image.RawFormat);
                Assert.Equal(new Size(40, 30), image.Size);
            }
            IVideo video = (IVideo)this.scanned.Video;
            // The video is random bytes, not an image, so its thumbnail task is expected to fail.
            Assert.False(video.GetThumbnail(new MemoryConsumer(), new Size(40, 30), null, null).WaitDone());
        }

        [Fact]
        public async Task GetAndThumbnailFailWhenTheOriginalAndItsCopyAreBothGone()
        {
            // b.jpg is the one file the other tests in this class do not read, so deleting it from
            // the shared card leaves them intact.
            IBaseMedia photo = this.scanned.Photo("b.jpg");
            string copy = TestSupport.CopyOf(this.scanned.Device, photo);
            Assert.True(TestSupport.WaitFor(() => File.Exists(copy)));
            File.Delete(Path.Combine(this.scanned.Card, "DCIM", "b.jpg"));
            File.Delete(copy);
            SyncResult result = SyncResult.Ok;

            Assert.False(photo.Get(new MemoryConsumer(), (sender, e) => result = e.Result, null).WaitDone());
            Assert.Equal(SyncResult.Failed, result);
            // A failed fetch also leaves the media's download state at Failed.
            Assert.Equal(DownloadStateType.Failed, ((IScanMedia)photo).DownloadLocalType);

            // Runs on the thread pool with a ten-second limit, so a thumbnail call that waits
            // forever for the missing file fails the test instead of hanging it.
            Task<bool> thumbnail = Task.Run(() => ((IPhoto)photo).GetThumbnail(new MemoryConsumer(), new Size(40, 30), null, null).WaitDone());
            Assert.False(await thumbnail.WaitAsync(TimeSpan.FromSeconds(10)));
        }
    }
}
