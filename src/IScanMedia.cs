/*
 * Declares what a scanned media item exposes: its download id, size, validity grade and deleted
 * flag, plus a settable download state, and the FileValidLevel grade scale.
 */
namespace ZALRELIN.Device.SDCard
{
    internal interface IScanMedia
    {
        DownloadStateType DownloadLocalType 
        {
            get;
            set;
        }

        string Id
        {
            get;
        }

        long Size
        {
            get;
        }

        FileValidLevel FileValid
        {
            get;
        }

        bool IsDeleted
        {
            get;
        }
    }

    public enum FileValidLevel
    {
        Bad,
        Poor,
        Good,
        Unknown,
    }

}
