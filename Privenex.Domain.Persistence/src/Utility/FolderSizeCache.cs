/*
 * Caches folder sizes in megabytes, keyed by folder path, and guards every read and write with a
 * single lock. GetFolderSizeMb scans the disk on a miss and stores the result, while
 * TryGetFolderSizeMb only reads the cache. InvalidateFolder and RenameFolder adjust the entries
 * whose keys start with a given path, so that sizes stay in step with changes on disk.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Privenex.Domain.Utilities;
using Utils.Common.Extensions;

namespace Privenex.Domain.Persistence.Utility
{
    public class FolderSizeCache : IFolderSizeCache
    {
        private readonly Dictionary<string, float> _cache = new Dictionary<string, float>();
        private readonly object _cacheLock = new object();

        /// <summary>
        /// Returns only a value already cached by GetFolderSizeMb and never touches the disk; null
        /// means the folder has not been measured yet.
        /// </summary>
        public float? TryGetFolderSizeMb(string folder)
        {
            if(string.IsNullOrEmpty(folder))
                throw new ArgumentException("The value cannot be null or empty.", nameof(folder));

            lock(_cacheLock)
            {
                if(_cache.TryGetValue(folder, out var size))
                    return size;

                return null;
            }
         }

        /// <summary>
        /// The cache key is the folder alone, so a later call with a different fileMask returns the
        /// size measured under the first mask.
        /// </summary>
        public float GetFolderSizeMb(string folder, string fileMask)
        {
            if(string.IsNullOrEmpty(folder))
                throw new ArgumentException("The value cannot be null or empty.", nameof(folder));

            // The disk scan runs inside the lock, so other callers block until it finishes.
            lock(_cacheLock)
            {
                if(_cache.TryGetValue(folder, out var size))
                    return size;

                size = GetFolderSizeMbPrivate(folder, fileMask);
                // A missing folder measures 0, and that 0 is cached as well.
                _cache[folder] = size;

                return size;
            }
        }

        public void InvalidateFolder(string folder)
        {
            lock(_cacheLock)
            {
                // The keys are copied with ToArray because removing entries while enumerating the
                // dictionary's key collection would throw.
                foreach(var item in _cache.Keys.Where(item => item.StartsWith(folder)).ToArray())
                {
                    _cache.Remove(item);
                }
            }
        }

        public void RenameFolder(string oldFolder, string newFolder)
        {
            lock(_cacheLock)
            {
                foreach (var item in _cache.Keys.Where(item => item.StartsWith(oldFolder)).ToArray())
                {
                    var size = _cache[item];
                    _cache.Remove(item);
                    // Each key starting with oldFolder is moved to a new key with oldFolder
                    // replaced by newFolder, and its cached size carries over unchanged.
                    var newKey = item.Replace(oldFolder, newFolder);
                    _cache[newKey] = size;
                }
            }
        }

        /// <summary>
        /// Sums the sizes of matching files and recurses into subfolders.
        /// </summary>
        private static float GetFolderSizeMbPrivate(string folder, string fileMask)
        {
       
            float sizeMb = 0;

            if(!Directory.Exists(folder))
                return sizeMb;

            // Holds the size of the first .bmp file measured in this folder; it is local to each
            // recursive call.
            float? nPlaneSizeMb = null;

            foreach (var file in Directory.EnumerateFiles(folder))
            {
                string fileExt = Path.GetExtension(file)?.ToLower();

                // fileMask is tested with string.Contains, so a file without an extension gives ""
                // and always matches, and a null mask counts every file.
                if(fileExt == null || fileMask == null || fileMask.Contains(fileExt))
                {
                    // Later .bmp files are assumed to be the same size as the first one, so three
                    // bitmaps whose first is 2 MB add 6 MB after reading only one FileInfo.
                    if(fileExt == ".bmp" && nPlaneSizeMb!=null)
                    {
                        sizeMb += nPlaneSizeMb.Value;
                    }
                    else
                    {
                        var fileInfo = new FileInfo(file);
                        var size = (float)fileInfo.Length.Convert(MemoryUnit.Bytes, MemoryUnit.MegaBytes);
                        sizeMb += size;
                        if(fileExt == ".bmp")
                        {
                            nPlaneSizeMb = size;
                        }
                    }
                }
            }
            
            // Each subfolder is measured recursively with the same mask, and its result is added
            // to this folder's total.
            sizeMb += Directory.EnumerateDirectories(folder).Sum(dir=>GetFolderSizeMbPrivate(dir, fileMask));
            return sizeMb;
        }
    }
}
