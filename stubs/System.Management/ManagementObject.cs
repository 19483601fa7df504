// Stand-in for System.Management (WMI), which works only on Windows. It answers from Linux's view
// of the same things: the block-device folder (/sys/block) and the mounts table (/proc/mounts).

using System.Collections.Generic;
using System.IO;
using System.Text;

namespace System.Management
{
    /// <summary>
    /// One WMI object: a disk drive (an entry of the block-device folder), a disk partition (a
    /// partition subfolder of a disk) or a logical disk (a mount of a partition).
    /// </summary>
    public class ManagementObject
    {
        /// <summary>The class name of disk drives.</summary>
        internal const string DiskDriveClass = "Win32_DiskDrive";

        /// <summary>The class name of disk partitions.</summary>
        internal const string DiskPartitionClass = "Win32_DiskPartition";

        /// <summary>The class name of logical disks.</summary>
        internal const string LogicalDiskClass = "Win32_LogicalDisk";

        /// <summary>Names the variable that moves the block-device folder from /sys/block.</summary>
        internal const string BlockDirVariable = "SYSTEM_MANAGEMENT_BLOCK_DIR";

        /// <summary>Names the variable that moves the mounts table from /proc/mounts.</summary>
        internal const string MountsFileVariable = "SYSTEM_MANAGEMENT_MOUNTS_FILE";

        /// <summary>The object's WMI class name.</summary>
        private readonly string className;

        /// <summary>The Linux name behind the object, such as "sdb" or "sdb1".</summary>
        private readonly string deviceName;

        /// <summary>The object's properties.</summary>
        private readonly PropertyDataCollection properties;

        /// <summary>Creates an object of the given class.</summary>
        private ManagementObject(string className, string deviceName, Dictionary<string, object> values)
        {
            this.className = className;
            this.deviceName = deviceName;
            this.properties = new PropertyDataCollection(values);
        }

        /// <summary>Gets the object's properties by name.</summary>
        public PropertyDataCollection Properties
        {
            get { return this.properties; }
        }

        /// <summary>
        /// Returns the objects of the given class that are related to this one: the partitions
        /// of a disk drive, or the logical disks (mounts) of a partition. Any other pairing, or
        /// a missing folder or mounts file, gives an empty collection.
        /// </summary>
        /// <param name="relatedClass">The WMI class name of the related objects.</param>
        public ManagementObjectCollection GetRelated(string relatedClass)
        {
            List<ManagementObject> items = new List<ManagementObject>();

            if (this.className == DiskDriveClass && relatedClass == DiskPartitionClass)
            {
                string diskPath = Path.Combine(BlockDirectory, this.deviceName);
                if (Directory.Exists(diskPath))
                {
                    foreach (string path in Directory.GetDirectories(diskPath))
                    {
                        if (File.Exists(Path.Combine(path, "partition")))
                        {
                            items.Add(new ManagementObject(DiskPartitionClass, Path.GetFileName(path), new Dictionary<string, object>()));
                        }
                    }
                }
            }
            else if (this.className == DiskPartitionClass && relatedClass == LogicalDiskClass)
            {
                string mountsFile = Setting(MountsFileVariable, "/proc/mounts");
                if (File.Exists(mountsFile))
                {
                    foreach (string line in File.ReadAllLines(mountsFile))
                    {
                        string[] fields = line.Split(new[] { ' ', '\t' }, StringSplitOptions.RemoveEmptyEntries);
                        if (fields.Length >= 2 && Path.GetFileName(Unescape(fields[0])) == this.deviceName)
                        {
                            Dictionary<string, object> values = new Dictionary<string, object>();
                            values["Name"] = Unescape(fields[1]);
                            items.Add(new ManagementObject(LogicalDiskClass, this.deviceName, values));
                        }
                    }
                }
            }

            return new ManagementObjectCollection(items);
        }

        /// <summary>Creates a disk drive object with its MediaType.</summary>
        internal static ManagementObject CreateDiskDrive(string name, string mediaType)
        {
            Dictionary<string, object> values = new Dictionary<string, object>();
            values["MediaType"] = mediaType;
            return new ManagementObject(DiskDriveClass, name, values);
        }

        /// <summary>The block-device folder: /sys/block unless the setting moves it.</summary>
        internal static string BlockDirectory
        {
            get { return Setting(BlockDirVariable, "/sys/block"); }
        }

        /// <summary>
        /// Returns the variable's value, or the Linux default when it is unset or empty. It is
        /// read on every query so that a test can change it between calls.
        /// </summary>
        private static string Setting(string variable, string fallback)
        {
            string value = Environment.GetEnvironmentVariable(variable);
            return string.IsNullOrEmpty(value) ? fallback : value;
        }

        /// <summary>
        /// Decodes the octal escapes of the mounts table, such as \040 for a space.
        /// </summary>
        private static string Unescape(string field)
        {
            StringBuilder result = new StringBuilder(field.Length);
            for (int i = 0; i < field.Length; i++)
            {
                if (field[i] == '\\' && i + 3 < field.Length && IsOctal(field[i + 1]) && IsOctal(field[i + 2]) && IsOctal(field[i + 3]))
                {
                    result.Append((char)(((field[i + 1] - '0') * 64) + ((field[i + 2] - '0') * 8) + (field[i + 3] - '0')));
                    i += 3;
                }
                else
                {
                    result.Append(field[i]);
                }
            }

            return result.ToString();
        }

        /// <summary>Tells whether the character is an octal digit.</summary>
        private static bool IsOctal(char c)
        {
            return c >= '0' && c <= '7';
        }
    }
}
