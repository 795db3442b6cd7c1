/*
 * Folder sizes in megabytes: a nullable try-get, a get with a file mask defaulting to all files,
 * and invalidate and rename calls.
 */
namespace Privenex.Domain.Utilities;

public interface IFolderSizeCache
{
    float? TryGetFolderSizeMb(string folder);

    float GetFolderSizeMb(string folder, string fileMask = "*");

    void InvalidateFolder(string folder);

    void RenameFolder(string oldFolder, string newFolder);
}
