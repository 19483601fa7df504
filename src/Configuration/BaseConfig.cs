using System;
using System.IO;

namespace ZALRELIN.Configuration
{
    public static class BaseConfig
    {
        /// <summary>
        /// The program's data folder under the user's application-data folder, created on use.
        /// </summary>
        public static string MyAppDataPath
        {
            get
            {
                string path = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData, Environment.SpecialFolderOption.DoNotVerify), "ZALRELIN");
                Directory.CreateDirectory(path);
                return path;
            }
        }
    }
}
