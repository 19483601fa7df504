// Stand-in for System.Management (WMI), which works only on Windows. It answers from Linux's view
// of the same things: the block-device folder (/sys/block) and the mounts table (/proc/mounts).

using System.Collections.Generic;
using System.IO;

namespace System.Management
{
    /// <summary>
    /// A WMI class by name. Only Win32_DiskDrive has instances here; any other name has none.
    /// </summary>
    public class ManagementClass
    {
        /// <summary>The WMI class name, such as "Win32_DiskDrive".</summary>
        private readonly string className;

        /// <summary>Creates the class for the given WMI class name.</summary>
        /// <param name="className">The WMI class name.</param>
        public ManagementClass(string className)
        {
            this.className = className;
        }

        /// <summary>
        /// Returns the instances of the class. For Win32_DiskDrive these are the entries of the
        /// block-device folder, each with a MediaType taken from its <c>removable</c> file. A
        /// missing folder or an unknown class name gives an empty collection.
        /// </summary>
        public ManagementObjectCollection GetInstances()
        {
            List<ManagementObject> items = new List<ManagementObject>();
            string blockDirectory = ManagementObject.BlockDirectory;

            if (this.className == ManagementObject.DiskDriveClass && Directory.Exists(blockDirectory))
            {
                foreach (string path in Directory.GetDirectories(blockDirectory))
                {
                    string name = Path.GetFileName(path);
                    string mediaType = IsRemovable(path) ? "Removable Media" : "Fixed hard disk media";
                    items.Add(ManagementObject.CreateDiskDrive(name, mediaType));
                }
            }

            return new ManagementObjectCollection(items);
        }

        /// <summary>Tells whether the disk folder's <c>removable</c> file holds 1.</summary>
        private static bool IsRemovable(string diskPath)
        {
            try
            {
                return File.ReadAllText(Path.Combine(diskPath, "removable")).Trim() == "1";
            }
            catch (IOException)
            {
                return false;
            }
            catch (UnauthorizedAccessException)
            {
                return false;
            }
        }
    }
}
