/*
 * Record of one file found by the scan, built from the '|'-separated fields that ScanRecoveryTask
 * has already checked. Field 0 is the Id, 2 the size, 3 the deleted flag, 4 the device path, 5 and
 * 6 the created and modified times, and 7 the validity level; field 1 is parsed by the caller, and
 * field 8 is not read. Every property except DownloadLocalType is fixed at construction.
 */
using System;
using System.IO;

namespace ZALRELIN.Device.SDCard
{
    internal class ScanMedia : IScanMedia
    {
        /// <summary>
        /// Every occurrence of this prefix is removed from field 0 to form the Id.
        /// </summary>
        private const string FileDataPrefix ="StartTranslate_";
        private File_Type fileType;
        private string fileName;
        private long fileSize;
        

        public ScanMedia(string[] fileAttrs, File_Type fileType)
        {
            this.Id = fileAttrs[0].Replace(FileDataPrefix, string.Empty);
            // The name is the last path segment of field 4; a blank path falls back to the Id.
            if (!string.IsNullOrEmpty(fileAttrs[4]))
            {
                this.fileName = Path.GetFileName(fileAttrs[4]);
            }
            else
            {
                this.fileName = this.Id;
            }

            this.fileType = fileType;
            this.fileSize = long.Parse(fileAttrs[2]);
            // Any nonzero number, not only 1, marks the file as deleted.
            this.IsDeleted = int.Parse(fileAttrs[3]) != 0;
            this.DeviceFilePath = fileAttrs[4];
            this.CreatedDate = DateTimeUtils.DateTimeFrom1970((double)long.Parse(fileAttrs[5]));
            this.ModifiedDate = DateTimeUtils.DateTimeFrom1970((double)long.Parse(fileAttrs[6]));
            // A blank field 7 gives Unknown without parsing; the caller leaves it blank on
            // purpose.
            this.FileValid = string.IsNullOrEmpty(fileAttrs[7]) ? FileValidLevel.Unknown : GetFileLevel(int.Parse(fileAttrs[7]));
        }

        /// <summary>
        /// 100 gives Good, 10–99 Poor and 0–9 Bad; negatives and anything above 100 give Unknown.
        /// Example: 55 maps to Poor, 101 to Unknown.
        /// </summary>
        FileValidLevel GetFileLevel(int level)
        {
            if (level == 100)
            {
                return FileValidLevel.Good;
            }
            else if (level >= 10 && level < 100)
            {
                return FileValidLevel.Poor;
            }
            else if (level >= 0 && level < 10)
            {
                return FileValidLevel.Bad;
            }
            else
            {
                return FileValidLevel.Unknown;
            }
        }


        public File_Type FileType
        {
            get { return fileType; }
        }

        public string FileName
        {
            get { return fileName; }
        }

        public long Size
        {
            get { return fileSize; }
        }

        public DateTime CreatedDate
        {
            get;
            private set;
        }

        public DateTime ModifiedDate
        {
            get;
            private set;
        }
        public string Id
        {
            get;
            private set;
        }

        public bool IsDeleted
        {
            get;
            private set;
        }

        public string DeviceFilePath
        {
            get;
            private set;
        }

        public FileValidLevel FileValid
        {
            get;
            private set;
        }

        #region IScanMedia Members


        /// <summary>
        /// The only writable property: FetchFileManager sets Success or Failed, and ReadFileTask
        /// polls it.
        /// </summary>
        public DownloadStateType DownloadLocalType
        {
            get;
            set;
        }

        #endregion
    }
}
