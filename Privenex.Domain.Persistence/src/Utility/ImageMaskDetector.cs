/*
 * Derives a file mask such as "*.png" for a folder of images, using the masks listed in
 * ImageBFactoryCv.ImageFileMasks. DetectImageMask looks only at the folder's own files and picks
 * the most common accepted extension, reporting how often it occurs; GuessImageMask stops at the
 * first accepted extension anywhere in the folder tree. Both return null for a missing folder or
 * when nothing matches.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Privenex.Domain.Utilities;
using GalriNor.Common.Types;
using MoreLinq;

namespace Privenex.Domain.Persistence.Utility
{
    public class ImageMaskDetector : IImageMaskDetector
    {
        public string DetectImageMask(string directory, out int numberOfOccurrences)
        {
            if (directory == null)
                throw new ArgumentNullException(nameof(directory));

            numberOfOccurrences = 0;

            if (!Directory.Exists(directory))
                return null;

            var allowedMasks = ImageBFactoryCv.ImageFileMasks;
            var extensions = new Dictionary<string, int>();

            foreach (var file in Directory.EnumerateFiles(directory))
            {
                // Extensions are lowercased, so ".PNG" and ".png" are counted together.
                var fileExt = Path.GetExtension(file)?.ToLower();

                // True when any allowed mask ends with the extension, e.g. ".tif" against "*.tif".
                var isAllowedFileExt = (fileExt != null) && !allowedMasks.All(item => !item.EndsWith(fileExt));

                if (!isAllowedFileExt)
                    continue;

                if (!extensions.ContainsKey(fileExt))
                    extensions[fileExt] = 1;
                else
                    ++extensions[fileExt];
            }

            if (extensions.Count == 0)
                return null;

            // Example: counts {".png": 3, ".tif": 5} give "*.tif" with 5 occurrences; on a tie
            // First takes one of the tied entries in dictionary enumeration order.
            var maximum = MoreEnumerable.MaxBy(extensions, item => item.Value).First();

            numberOfOccurrences = maximum.Value;

            return "*" + maximum.Key;
        }

        public string GuessImageMask(string directory)
        {
            if (directory == null)
                throw new ArgumentNullException(nameof(directory));

            if (!Directory.Exists(directory))
                return null;

            // The starting folder comes first in the list, so its own files are checked before any
            // subfolder.
            var directories = new List<string> { directory };
            var subDirs = Directory.EnumerateDirectories(directory, "*", SearchOption.AllDirectories);

            directories.AddRange(subDirs);

            var allowedMasks = ImageBFactoryCv.ImageFileMasks;

            foreach (var dir in directories)
            {
                foreach (var file in Directory.EnumerateFiles(dir))
                {
                    var fileExt = Path.GetExtension(file)?.ToLower();

                    // Contains rather than EndsWith: the extension only has to appear somewhere in
                    // a mask.
                    var isKnownFileExt = !string.IsNullOrWhiteSpace(fileExt) && !allowedMasks.All(item => !item.Contains(fileExt));

                    if (isKnownFileExt)
                        return "*" + fileExt;
                }
            }

            return null;
        }
    }
}
