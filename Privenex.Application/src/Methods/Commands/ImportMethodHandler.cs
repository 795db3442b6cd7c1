/*
 * Extracts a method archive into the application data folder, recreating each entry's relative
 * path under it. The archive is accepted only if at least one entry starts with the method or
 * offline method folder name. Entries without an extension or with the 3D computed-data suffix are
 * skipped, and entries whose combined path falls outside the data folder are ignored. Existing
 * files are overwritten, and progress advances once per extracted entry.
 */
using System;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Privenex.Application.Requests.Methods.Commands;
using Privenex.Domain.Common;
using Utility.QueueableRequest;
using Utils.Logger;

namespace Privenex.Application.Methods.Commands
{
    /// <summary>
    /// Handles <see cref="ImportMethod"/>. No response is returned.
    /// </summary>
    public class ImportMethodHandler : IQueueableRequestHandler<ImportMethod>
    {
        /// <summary>
        /// Matches the camera subfolder prefix used by the export, so cancellation treats the same
        /// folder layout the same way.
        /// </summary>
        private const string CameraFolderPrefix = "cam";
        private static readonly ILogger Log = LogManager.GetLogger(typeof(ImportMethodHandler));
        private readonly IAppFilePaths _appFilePaths;

        public ImportMethodHandler(IAppFilePaths appFilePaths)
        {
            _appFilePaths = appFilePaths ?? throw new ArgumentNullException(nameof(appFilePaths));
        }

        public async Task Handle(ImportMethod request, CancellationToken cancellationToken)
        {
            await Task.Run(() =>
            {
                // FileShare.ReadWrite lets the archive be opened even while another handle has it
                // open for writing.
                using (var fs = File.Open(request.FilePath, FileMode.Open, FileAccess.Read, FileShare.ReadWrite))
                {
                    using (var zip = new ZipArchive(fs, ZipArchiveMode.Read))
                    {
                        // All is true for an empty entry list, so an empty archive is rejected
                        // here as well.
                        if (zip.Entries.All(item =>
                                !item.FullName.StartsWith(_appFilePaths.MethodFolderName) && 
                                !item.FullName.StartsWith(_appFilePaths.OfflineMethodFolderName)))
                        {
                            throw new InvalidOperationException("The imported file has unsupported format.");
                        }

                        request.Progress.Min = 0;
                        // Max counts all entries, including those skipped below, so Value can end
                        // below Max.
                        request.Progress.Max = zip.Entries.Count;
                        foreach (var entry in zip.Entries)
                        {
                            var extension = Path.GetExtension(entry.FullName);
                            // Folder entries have no extension and are skipped; folders are
                            // instead created on demand from the file paths.
                            if (string.IsNullOrWhiteSpace(extension) || extension == _appFilePaths.ComputedDataFolder3dSuffix)
                            {
                                continue;
                            }

                            var folder = Path.GetFileName(Path.GetDirectoryName(entry.FullName));
                            // Cancellation mirrors the export loop: an entry outside a camera
                            // subfolder ends extraction, an entry in a folder starting with cam0
                            // returns from the lambda, and entries in other camera folders are
                            // still extracted. Files already written stay on disk.
                            if (cancellationToken.IsCancellationRequested)
                            {
                                if (folder == null || !folder.StartsWith(CameraFolderPrefix))
                                {
                                    break;
                                }

                                if (folder.StartsWith("cam0"))
                                {
                                    return;
                                }
                            }

                            // Path.Combine drops the data folder when the entry name is rooted,
                            // and '..' segments can climb out of it, so the combined path is
                            // checked before anything is written.
                            var archiveEntryFilePath = Path.Combine(_appFilePaths.DataFolder, entry.FullName);
                            if (!IsInsideFolder(archiveEntryFilePath, _appFilePaths.DataFolder))
                            {
                                continue;
                            }

                            CreateFolderIfNeeded(Path.GetDirectoryName(archiveEntryFilePath));
                            // The true argument overwrites an existing file of the same name.
                            entry.ExtractToFile(archiveEntryFilePath, true);
                            request.Progress.Value++;
                        }
                    }
                }
            }, cancellationToken).ConfigureAwait(false);

            Log.Info($"Method file '{request.FilePath}' imported.");
        }

        private static bool IsInsideFolder(string filePath, string folderPath)
        {
            // The folder gets exactly one trailing separator, so for a folder C:\Data a path such
            // as C:\Data2\x does not match; the comparison ignores case.
            var fullFolderPath = Path.GetFullPath(folderPath).TrimEnd(Path.DirectorySeparatorChar) + Path.DirectorySeparatorChar;
            return Path.GetFullPath(filePath).StartsWith(fullFolderPath, StringComparison.OrdinalIgnoreCase);
        }

        /// <summary>
        /// Recurses up to the first existing ancestor, then creates the folders on the way back
        /// down.
        /// </summary>
        private static void CreateFolderIfNeeded(string folderPath)
        {
            // Try to create parent folder(s).
            if (Directory.Exists(folderPath))
            {
                return;
            }

            CreateFolderIfNeeded(Path.GetDirectoryName(folderPath));
            Directory.CreateDirectory(folderPath);
        }
    }
}
