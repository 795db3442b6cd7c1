/*
 * Builds a timestamped log path under a directory that is given relative to the folder holding the
 * executing assembly.
 */
using System;
using System.IO;
using System.Reflection;

namespace pelvevo.NMCLib
{
    public class SubFunctions
    {
        /// <summary>
        /// Combines the assembly folder with the relative path through Uri, then appends a file
        /// name in the form yyyyMMdd HHmmss taken from the local clock. Two calls within the same
        /// second give the same path.
        /// </summary>
        public static string MakeLogDirectoryPath(string logDirectoryRelativePath)
        {
            var basePath = Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location);
            // The trailing separator matters. Without it, Uri would treat the last folder as a
            // file and resolve the relative path beside that folder instead of inside it.
            var baseDirectoryPath = basePath + Path.DirectorySeparatorChar;
            try
            {
                var baseUri = new Uri(baseDirectoryPath);
                var directoryUri = new Uri(baseUri, logDirectoryRelativePath);
                var directoryPath = directoryUri.LocalPath;
                var fileName = System.DateTime.Now.ToString("yyyyMMdd HHmmss");
                var filePath = Path.Combine(directoryPath, fileName);
                return filePath;
            }
            catch (UriFormatException)
            {
                // Only UriFormatException is caught, giving an empty string. Other exceptions
                // reach the caller.
                return string.Empty;
            }
        }
    }
}
