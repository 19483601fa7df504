/*
 * Enumerates the kinds of file a scan can classify, with File_Unknown as the zero value.
 */
using ZALRELIN.Device.Base;
using ZALRELIN.Common;
using ZALRELIN.Conversion;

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
