/*
 * Holds the videos of one folder and turns scanned entries into Video items whose local files sit
 * under the device's scan save path.
 */
using System.IO;

using ZALRELIN.Device.Base;
using ZALRELIN.Conversion;

namespace ZALRELIN.Device.SDCard
{
    class VideoList : DataItemList<Video, IVideo>, IVideoList
    {
        private VideoFolder folder;

        public VideoList(VideoFolder folder)
        {
            this.folder = folder;
        }

        #region IMobileScanVideo members
        public IScanMedia Add(ScanMedia media)
        {
             Video video = new Video(folder);
             video.Id = media.Id;
             video.FileName = media.FileName;
             // The local file is named after the download id, not the file name, and the id's
             // extension is dropped. Example: with ScanSavePath D:\scan and id abc.dat, the path
             // is D:\scan\abc.
             video.Path = Path.Combine(this.folder.Owner.Device.ScanSavePath,Path.GetFileNameWithoutExtension(media.Id));
             video.Size = media.Size;
             video.IsDeleted = media.IsDeleted;
             video.FileValid = media.FileValid;
             this.Add(video);
             return video;	        
        }
        #endregion

        public IVideo Add(string fileName)
        {
            return null;
        }

        public IVideo Add(string destFileName, MediaCategoryType category)
        {
            return null;
        }
    }

}
