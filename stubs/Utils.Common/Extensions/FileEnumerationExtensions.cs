// Stand-in for Utils.Common, which no registry here serves: lists the files of a folder in a chosen FileSortOrder.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;

namespace Utils.Common.Extensions
{
    public static class FileEnumerationExtensions
    {
        public static IEnumerable<string> EnumerateFiles(this string directory, string searchPattern, SearchOption searchOption, FileSortOrder sortOrder)
        {
            var files = Directory.EnumerateFiles(directory, searchPattern, searchOption);
            switch (sortOrder)
            {
                case FileSortOrder.Natural:
                    // Numbers are padded so that "img10" follows "img9".
                    return files.OrderBy(f => Regex.Replace(f, @"\d+", m => m.Value.PadLeft(20, '0')), StringComparer.OrdinalIgnoreCase);
                case FileSortOrder.DescendingByCreationTime:
                    return files.OrderByDescending(File.GetCreationTimeUtc);
                default:
                    return files.OrderBy(f => f, StringComparer.OrdinalIgnoreCase);
            }
        }
    }
}
