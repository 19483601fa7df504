/*
 * Defines three scan modes, numbered 0 to 2 explicitly, and two photo selection scopes.
 */
using System.Reflection;

namespace ZALRELIN.Device.SDCard
{
    [Obfuscation(Exclude = true)]
    public enum ScanRecoverType
    {
        DeleteScan = 0,
        AllScan = 1,
        SeniorScan = 2,
    }

    public enum PhotoType
    {
        Camera,
        AllPhotos,
    }
}
