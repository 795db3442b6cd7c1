// Stand-in for Utils.Common, which no registry here serves: whether this process can write into a folder (it writes and deletes a probe file there).
using System;
using System.IO;

namespace Utils.Common
{
    public static class DirectoryWriteAccessExtensions
    {
        /// <summary>True when a file can be created in the folder; with throwOnDenied the refusal is rethrown instead of answered false.</summary>
        public static bool HasWriteAccess(this DirectoryInfo directory, bool throwOnDenied)
        {
            var probe = Path.Combine(directory.FullName, "." + Guid.NewGuid().ToString("N") + ".tmp");
            try
            {
                File.WriteAllBytes(probe, Array.Empty<byte>());
                File.Delete(probe);
                return true;
            }
            catch (Exception e) when (!throwOnDenied && (e is UnauthorizedAccessException || e is IOException))
            {
                return false;
            }
        }
    }
}
