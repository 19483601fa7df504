/*
 * Recovers the files of one card folder from the command line. It parses the three arguments,
 * opens the card as a device and loads its photo, music, video and app-document managers. It runs
 * the raw scan while printing progress, then lists every recovered file, copies it into the output
 * folder and makes a thumbnail for each copied photo. It ends by saving a playlist of the card's
 * music and printing the card's space. The exit code is 2 for bad arguments, 1 for a failed scan
 * and 0 otherwise.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Threading;
using ZALRELIN.Conversion;
using ZALRELIN.Device;
using ZALRELIN.Device.SDCard;
using ZALRELIN.Tasks;

namespace ScanCard
{
    /// <summary>
    /// Does a host program's part for one card folder: opens it, scans it, lists what was recovered
    /// and copies it out, through the module's public surface only.
    /// </summary>
    internal static class Program
    {
        private const string Usage = "usage: ScanCard <card folder> <DeleteScan|AllScan|SeniorScan> <output folder>";

        private static int Main(string[] args)
        {
            ScanRecoverType scanType;
            // Enum.TryParse also accepts numeric strings, so "7" would parse. IsDefined keeps only
            // named members, and any argument count other than three prints the usage.
            if (args.Length != 3 || !Enum.TryParse(args[1], out scanType) || !Enum.IsDefined(scanType))
            {
                Console.WriteLine(Usage);
                return 2;
            }
            string output = args[2];
            string thumbs = Path.Combine(output, "thumbs");
            // Creating the thumbs folder also creates the output folder above it, so both exist
            // before any copy.
            Directory.CreateDirectory(thumbs);

            Console.WriteLine("Cards: " + string.Join(", ", SDCardDeviceManager.SDCards));
            IMobileDevice device = SDCardDeviceManager.GetSDCardDevice(args[0], scanType);
            Console.WriteLine("Device {0}: {1}, {2}", device.DeviceInfo.CustomName, device.Connection.Status, device.Connection.ConnectPrepareCheck());

            IMobileResManager[] managers = { device.PhotoManager, device.MusicManager, device.VideoManager, device.AppDocumentManager };
            foreach (IMobileResManager manager in managers)
            {
                // Each manager's load is waited on before the scan runs and before its lists are
                // read below.
                manager.Load(null, null).WaitDone();
                manager.CheckLoad(PurposeOfPrepareLoad.Open, null, null);
            }

            // The recovery manager is not a device property; it is taken from the connection's
            // services.
            IRecoveryManager recovery = (IRecoveryManager)device.Connection.GetService(typeof(IRecoveryManager));
            IAsyncTask scan = recovery.RawScan(RawScanType.All, RawScanFileType.All, null, null);
            scan.Start();
            // Polls every half second. The final progress is printed after the loop, because the
            // loop can end without printing it.
            while (!scan.IsCompleted)
            {
                Console.WriteLine("Scanning: {0}%", scan.Progress);
                Thread.Sleep(500);
            }
            if (!scan.WaitDone())
            {
                Console.Error.WriteLine("The scan of {0} failed.", args[0]);
                return 1;
            }
            Console.WriteLine("Scanning: {0}%", scan.Progress);

            List<IBaseMedia> found = new List<IBaseMedia>();
            foreach (IPhotoFolder folder in device.PhotoManager.Folders)
            {
                found.AddRange(folder.Items);
            }
            found.AddRange(device.MusicManager.Musics);
            foreach (IVideoFolder folder in device.VideoManager.Folders)
            {
                found.AddRange(folder.Items);
            }
            foreach (IAppDocumentItem app in device.AppDocumentManager.Apps)
            {
                found.AddRange(app.Documents);
            }

            foreach (IBaseMedia media in found)
            {
                Console.WriteLine("{0,-9} {1,-30} {2,10} bytes  {3,-7} {4}", media.MediaType, media.FileName, media.Size, media.FileValid,
                                  media.IsDeleted ? "deleted" : "present");
                // Copies are named by file name alone, and FileConsumer opens with
                // FileMode.Create. A later file with the same name therefore replaces an earlier
                // copy.
                bool copied = media.Get(new FileConsumer(Path.Combine(output, media.FileName)), null, null).WaitDone();
                if (!copied)
                {
                    Console.WriteLine("          could not be copied out");
                }
                IPhoto photo = media as IPhoto;
                // Thumbnails are made only for photos that were copied. The name keeps the file's
                // stem with a .jpg extension, so IMG_1.png gives thumbs/IMG_1.jpg.
                if (copied && photo != null)
                {
                    FileConsumer thumb = new FileConsumer(Path.Combine(thumbs, Path.GetFileNameWithoutExtension(media.FileName) + ".jpg"));
                    photo.GetThumbnail(thumb, new Size(96, 96), null, null).WaitDone();
                }
            }

            IPlaylist playlist = device.MusicManager.Playlists.Add("Recovered");
            foreach (IAudio song in device.MusicManager.Musics)
            {
                playlist.Items.Add(song.Id);
            }
            // The save task is started here and then waited on for its result.
            IAsyncTask save = device.MusicManager.Playlists.Save(null, null);
            save.Start();
            Console.WriteLine("Playlist {0} saved: {1}", playlist.Title, save.WaitDone());
            foreach (IPlaylistItem item in playlist.Items)
            {
                Console.WriteLine("  " + item.MediaId);
            }

            device.StorageInfos.Load(null, null).WaitDone();
            IStorageSpaceInfo card = device.StorageInfos.Card;
            Console.WriteLine("Storage: {0} bytes in all, {1} used, {2} available", card.Total, card.Used, card.Available);
            return 0;
        }

        /// <summary>
        /// Writes what it receives into a file.
        /// </summary>
        private class FileConsumer : IFileConsumer
        {
            private string path;

            public FileConsumer(string path)
            {
                this.path = path;
            }

            /// <summary>
            /// FileMode.Create overwrites an existing file, and FileShare.None keeps others out
            /// while it is written. The caller's options, such as SequentialScan from CopyToAsync,
            /// pass through with a 4096-byte buffer.
            /// </summary>
            public Stream Create(FileOptions options)
            {
                return new FileStream(this.path, FileMode.Create, FileAccess.Write, FileShare.None, 4096, options);
            }
        }
    }
}
