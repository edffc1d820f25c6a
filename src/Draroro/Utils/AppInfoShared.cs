/*
 * Gives a per-user tools folder under local application data and creates it on every read, so
 * callers can write into it at once.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using System.IO;
using System.Runtime.Versioning;

namespace Google.Draroro.Utils
{
    public static class AppInfoShared
    {
        public static string AppDataPathTools
        {
            get
            {
                // The trailing separator lets callers add a file name by plain concatenation.
                string basePath = Path.Combine(
                        Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData),
                        "Google",
                        "Play Games Tools") +
                    Path.DirectorySeparatorChar;
                Directory.CreateDirectory(basePath);
                return basePath;
            }
        }
    }
}
