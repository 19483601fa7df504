using ZALRELIN.Device;

namespace ZALRELIN.Common
{
    /// <summary>
    /// The media type of a file by its extension, read off its MIME type.
    /// </summary>
    public static class MediaTypeHelper
    {
        /// <summary>
        /// The extension is given without its dot; images, audio, video and documents are told
        /// apart, anything else is Unknown.
        /// </summary>
        public static MediaType MediaTypeByExtension(string extension)
        {
            string mimeType = MimeTypes.MimeTypeByExtension(extension);
            if (mimeType.StartsWith("image/"))
            {
                return MediaType.Image;
            }
            if (mimeType.StartsWith("audio/"))
            {
                return MediaType.Audio;
            }
            if (mimeType.StartsWith("video/"))
            {
                return MediaType.Video;
            }
            if (mimeType.StartsWith("text/") || mimeType.StartsWith("application/") && mimeType != "application/octet-stream")
            {
                return MediaType.Document;
            }
            return MediaType.Unknown;
        }
    }
}
