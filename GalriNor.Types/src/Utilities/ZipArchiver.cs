/*
 * Packs named text entries into a zip stream, and reads a zip stream back into a dictionary from
 * name to text. Both methods leave the caller's stream open, so the caller keeps ownership and
 * must dispose it.
 */
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;

namespace GalriNor.Types.Utilities
{
    public static class ZipArchiver
    {
        public static void Write(
            IReadOnlyDictionary<string, string> textByFilename,
            Stream zipOutputStream)
        {
            Argument.CheckNotNull(textByFilename, nameof(textByFilename));
            Argument.CheckNotNull(zipOutputStream, nameof(zipOutputStream));

            // Disposing the archive at the end of Write is what writes the zip's central
            // directory, so the stream is a complete zip only after Write returns.
            using var archive = new ZipArchive(zipOutputStream, ZipArchiveMode.Create, leaveOpen: true);
            foreach (var label in textByFilename)
            {
                using var entryStream = archive.CreateEntry(label.Key).Open();
                using var streamWriter = new StreamWriter(entryStream);
                streamWriter.Write(label.Value);
            }
        }

        public static Dictionary<string, string> Read(
            Stream zipInputStream)
        {
            Argument.CheckNotNull(zipInputStream, nameof(zipInputStream));

            var textByFilename = new Dictionary<string, string>();
            using var archive = new ZipArchive(zipInputStream, ZipArchiveMode.Read, leaveOpen: true);
            // An archive with two entries of the same full name makes Add throw ArgumentException.
            foreach (var entry in archive.Entries)
            {
                using var entryStream = entry.Open();
                using var streamReader = new StreamReader(entryStream);
                // Keys are full entry names including folders, matching the names given to Write.
                textByFilename.Add(entry.FullName, streamReader.ReadToEnd());
            }
            return textByFilename;
        }
    }
}
