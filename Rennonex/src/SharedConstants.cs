using System;
using System.IO;

namespace Rennonex
{
    public static class SharedConstants
    {
        public static readonly string ApplicationDataFolder = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), "Rennonex");

        /// <summary>
        /// The download list file; a field, so tests can point it elsewhere.
        /// </summary>
        public static string SerializedDownloadsFileName = Path.Combine(ApplicationDataFolder, "Downloads.json");
    }
}
