/*
 * Maps a file extension to its MIME type through a fixed table of image, audio, video and
 * office-document extensions. Anything else falls back to application/octet-stream, which
 * MediaTypeHelper reads as Unknown.
 */
using System;
using System.Collections.Generic;

namespace ZALRELIN.Common
{
    /// <summary>
    /// The MIME type of a file by its extension.
    /// </summary>
    public static class MimeTypes
    {
        /// <summary>
        /// Keys match regardless of case, so "JPG" and "jpg" both give image/jpeg. Several keys
        /// share one type; for example, m4a, m4r and m4b all give audio/mp4.
        /// </summary>
        private static readonly Dictionary<string, string> mimeTypes = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase)
        {
            { "jpg", "image/jpeg" }, { "jpeg", "image/jpeg" }, { "gif", "image/gif" }, { "png", "image/png" },
            { "bmp", "image/bmp" }, { "tif", "image/tiff" }, { "tiff", "image/tiff" },
            { "aac", "audio/aac" }, { "m4a", "audio/mp4" }, { "mp3", "audio/mpeg" }, { "wma", "audio/x-ms-wma" },
            { "m4r", "audio/mp4" }, { "m4b", "audio/mp4" },
            { "mp4", "video/mp4" }, { "3gp", "video/3gpp" }, { "3g2", "video/3gpp2" }, { "avi", "video/x-msvideo" },
            { "wmv", "video/x-ms-wmv" }, { "m4v", "video/x-m4v" },
            { "doc", "application/msword" },
            { "docx", "application/vnd.openxmlformats-officedocument.wordprocessingml.document" },
            { "xls", "application/vnd.ms-excel" },
            { "xlsx", "application/vnd.openxmlformats-officedocument.spreadsheetml.sheet" },
            { "ppt", "application/vnd.ms-powerpoint" },
            { "pptx", "application/vnd.openxmlformats-officedocument.presentationml.presentation" },
            { "pdf", "application/pdf" }, { "txt", "text/plain" }, { "rtf", "application/rtf" }, { "csv", "text/csv" },
            { "odt", "application/vnd.oasis.opendocument.text" },
            { "ods", "application/vnd.oasis.opendocument.spreadsheet" },
            { "odp", "application/vnd.oasis.opendocument.presentation" },
        };

        /// <summary>
        /// The extension is given without its dot; an unknown one gives application/octet-stream.
        /// </summary>
        public static string MimeTypeByExtension(string extension)
        {
            string mimeType;
            // The null check is needed because Dictionary.TryGetValue throws on a null key. A name
            // given with its dot, such as ".mp3", finds no key and so gives
            // application/octet-stream.
            if (extension != null && mimeTypes.TryGetValue(extension, out mimeType))
            {
                return mimeType;
            }
            return "application/octet-stream";
        }
    }
}
