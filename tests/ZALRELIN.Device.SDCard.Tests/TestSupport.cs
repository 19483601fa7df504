using System;
using System.IO;
using System.Drawing;
using System.Drawing.Imaging;
using System.Runtime.CompilerServices;
using Xunit;
using ZALRELIN.Device.SDCard;
using ZALRELIN.Tasks;

// The recovery engine and SDCardDeviceManager are process-wide: the tests run one at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace ZALRELIN.Device.SDCard.Tests
{
    /// <summary>
    /// Gives each test run its own application-data folder and card folders, and opens devices
    /// the way a host does.
    /// </summary>
    internal static class TestSupport
    {
        public static string Root { get; private set; }

        [ModuleInitializer]
        internal static void Initialize()
        {
            Root = Directory.CreateTempSubdirectory("sdcard-tests-").FullName;
            Environment.SetEnvironmentVariable("XDG_CONFIG_HOME", Path.Combine(Root, "config"));
            Environment.SetEnvironmentVariable("SYSTEM_MANAGEMENT_BLOCK_DIR", Path.Combine(Root, "block"));
            Environment.SetEnvironmentVariable("SYSTEM_MANAGEMENT_MOUNTS_FILE", Path.Combine(Root, "mounts"));
        }

        public static string NewFolder(string name)
        {
            return Directory.CreateDirectory(Path.Combine(Root, name + "-" + Guid.NewGuid().ToString("N"))).FullName;
        }

        /// <summary>
        /// Opens the card folder as the current device, with its own scan save path.
        /// </summary>
        public static SDCardDevice OpenDevice(string cardFolder, ScanRecoverType scanType)
        {
            SDCardDevice device = (SDCardDevice)SDCardDeviceManager.GetSDCardDevice(cardFolder + "/", scanType);
            device.ScanSavePath = NewFolder("save");
            return device;
        }

        /// <summary>
        /// A card with two photos over 4 KB and one under, a song, a video and a document.
        /// </summary>
        public static string MakeCard()
        {
            string card = NewFolder("card");
            Random random = new Random(7);
            foreach (string folder in new[] { "DCIM", "Music", "Movies", "Documents" })
            {
                Directory.CreateDirectory(Path.Combine(card, folder));
            }
            SaveNoise(Path.Combine(card, "DCIM", "a.png"), ImageFormat.Png, random);
            SaveNoise(Path.Combine(card, "DCIM", "b.jpg"), ImageFormat.Jpeg, random);
            WriteRandom(Path.Combine(card, "small.jpg"), 100, random);
            WriteRandom(Path.Combine(card, "Music", "song.mp3"), 3000, random);
            WriteRandom(Path.Combine(card, "Movies", "clip.mp4"), 20000, random);
            WriteRandom(Path.Combine(card, "Documents", "notes.doc"), 1500, random);
            return card;
        }

        private static void SaveNoise(string path, ImageFormat format, Random random)
        {
            using (Bitmap bitmap = new Bitmap(120, 90))
            {
                for (int x = 0; x < bitmap.Width; x++)
                {
                    for (int y = 0; y < bitmap.Height; y++)
                    {
                        bitmap.SetPixel(x, y, Color.FromArgb(random.Next(256), random.Next(256), random.Next(256)));
                    }
                }
                bitmap.Save(path, format);
            }
        }

        private static void WriteRandom(string path, int size, Random random)
        {
            byte[] data = new byte[size];
            random.NextBytes(data);
            File.WriteAllBytes(path, data);
        }

        /// <summary>
        /// Opens the card and runs the scan that the host gets from the connection's services.
        /// </summary>
        public static SDCardDevice Scan(string cardFolder, ScanRecoverType scanType, out bool succeeded)
        {
            SDCardDevice device = OpenDevice(cardFolder, scanType);
            IDeviceConnection connection = ((IMobileDevice)device).Connection;
            IRecoveryManager recovery = (IRecoveryManager)connection.GetService(typeof(IRecoveryManager));
            IAsyncTask scan = recovery.RawScan(RawScanType.All, RawScanFileType.All, null, null);
            scan.Start();
            succeeded = scan.WaitDone();
            return device;
        }

        /// <summary>
        /// Where the engine puts its copy of a scanned file: the scan save path, named after the
        /// file's id without its extension.
        /// </summary>
        public static string CopyOf(SDCardDevice device, IBaseMedia media)
        {
            return Path.Combine(device.ScanSavePath, UnixPath.GetFileNameWithoutExtension(((IScanMedia)media).Id));
        }

        /// <summary>
        /// Waits up to ten seconds for the condition.
        /// </summary>
        public static bool WaitFor(Func<bool> condition)
        {
            for (int i = 0; i < 100 && !condition(); i++)
            {
                System.Threading.Thread.Sleep(100);
            }
            return condition();
        }

        /// <summary>
        /// A scanned file as the engine reports it.
        /// </summary>
        public static ScanMedia Media(string id, File_Type type, long size, string path)
        {
            string[] fields = { "StartTranslate_" + id, ((int)type).ToString(), size.ToString(), "0", path, "0", "0", "100", ">" };
            return new ScanMedia(fields, type);
        }
    }

    /// <summary>
    /// Keeps what is written into it in memory.
    /// </summary>
    internal class MemoryConsumer : IFileConsumer
    {
        private readonly MemoryStream stream = new MemoryStream();

        public Stream Create(FileOptions options)
        {
            return this.stream;
        }

        public byte[] Data
        {
            get { return this.stream.ToArray(); }
        }
    }
}
