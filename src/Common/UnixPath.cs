namespace System.IO
{
    /// <summary>
    /// Parts of a '/'-separated path, whatever the system's separator.
    /// </summary>
    public static class UnixPath
    {
        public static string GetFileName(string path)
        {
            return path == null ? null : path.Substring(path.LastIndexOf('/') + 1);
        }

        public static string GetFileNameWithoutExtension(string path)
        {
            string name = GetFileName(path);
            int dot = name == null ? -1 : name.LastIndexOf('.');
            return dot < 0 ? name : name.Substring(0, dot);
        }

        /// <summary>
        /// The extension without its dot, or an empty string when the name has none.
        /// </summary>
        public static string GetExtensionWithoutDot(string path)
        {
            string name = GetFileName(path);
            int dot = name == null ? -1 : name.LastIndexOf('.');
            return dot < 0 ? string.Empty : name.Substring(dot + 1);
        }
    }
}
