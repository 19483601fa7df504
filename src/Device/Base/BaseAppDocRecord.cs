using System;

namespace ZALRELIN.Device.Base
{
    /// <summary>
    /// The record of one app that holds documents.
    /// </summary>
    public class BaseAppDocRecord : DataRecord
    {
        public string appid;
        public string appname;
        public string sandboxName;
        public string rootpath;
    }

    /// <summary>
    /// The record of one document of an app.
    /// </summary>
    public class BaseAppDocumentFileRecord : DataRecord
    {
        public string FileName;
        public string Path;
        public long FileSize;
        public string Extension;
        public StoreMedium StoreMedium;
        public string MimeType;
        public MediaType MediaType;
        public string Title;
        public DateTime AddedTime;
        public DateTime ModifiedTime;
    }
}
