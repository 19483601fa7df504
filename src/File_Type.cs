using ZALRELIN.Device.Base;
using ZALRELIN.Device.SDCard.Properties;
using ZALRELIN.Common;
using ZALRELIN.Conversion;
using ZALRELIN.VFS;
using ZALRELIN.FilesystemImage;

namespace ZALRELIN.Device.SDCard
{
    public enum File_Type
    {
        File_Unknown,
        File_Photo,
        File_Video,
        File_Audio,
        File_Document,
    }
}
