/*
 * Keeps the photos of one PhotoFolder and builds Photo objects from scan results.
 */
using System;
using ZALRELIN.Device;
using System.IO;

namespace ZALRELIN.Device.SDCard
{
    /// <summary>
    /// 本地的图片集合
    /// </summary>
    internal class PhotoList : DataItemList<Photo, IPhoto>, IPhotoList
    {
        private PhotoFolder folder;

        /// <summary>
        /// 构造函数
        /// </summary>
        /// <param name="folder">
        /// 创建它的媒体文件夹
        /// </param>
        public PhotoList(PhotoFolder folder)
        {
            this.folder = folder;
        }

        /// <summary>
        /// 通过媒体文件在设备上的唯一ID查找媒体文件
        /// </summary>
        /// <param name="id">
        /// 媒体文件的ID
        /// </param>
        /// <returns>
        /// 如果列表中存在有指定ID的媒体文件则返回它，否则返回空引用
        /// </returns>
        public IPhoto Find(object id)
        {
            foreach (Photo photo in this)
            {
                // The id is cast to string, so an id of any other type throws
                // InvalidCastException. The comparison is ordinal and case-sensitive.
                if (photo.Id == (string)id)
                    return photo;
            }
            return null;
        }

        public IPhoto Add(string fileName)
        {
            return null;

        }

        public IScanMedia Add(ScanMedia media)
        {
            Photo photo = new Photo(folder, PhotoType.AllPhotos);
            photo.Id = media.Id;
            // The FileName setter also fills Title, Extension and the MIME type.
            photo.FileName = media.FileName;
            // Path is the scan folder plus the Id without its extension; for example, ScanSavePath
            // "D:\scan" and Id "abc.jpg" give "D:\scan\abc".
            photo.Path = Path.Combine(folder.PhotoManager.Device.ScanSavePath, Path.GetFileNameWithoutExtension(media.Id));
            photo.Size = media.Size;
            photo.IsDeleted = media.IsDeleted;
            photo.FileValid = media.FileValid;
            this.Add(photo);
            return photo;
        }

        public IPhoto Add(string destFileName, MediaType mediaType, DateTime createTime, DateTime modifiedTime)
        {
            return null;
        }
    }
}
