// Stand-in for Utils.Common, which no registry here serves: moving a folder (also to another drive) and granting the Everyone group full control of a data folder on NTFS.
using System.IO;
using System.Linq;
using System.Security.AccessControl;
using System.Security.Principal;

namespace Utils.Common
{
    public static class DirectoryInfoExtensions
    {
        /// <summary>
        /// Moves the folder with its content to the destination path, creating the destination's
        /// parent; a move to another drive copies the files and deletes the source.
        /// </summary>
        public static void MoveDirectory(this DirectoryInfo source, DirectoryInfo destination)
        {
            if (destination.Parent != null && !destination.Parent.Exists)
                destination.Parent.Create();

            if (string.Equals(Path.GetPathRoot(source.FullName), Path.GetPathRoot(destination.FullName), System.StringComparison.OrdinalIgnoreCase))
            {
                Directory.Move(source.FullName, destination.FullName);
                return;
            }

            CopyDirectory(source, destination);
            source.Delete(recursive: true);
        }

        public static bool IsOnNtfsDrive(this DirectoryInfo directory) =>
            new DriveInfo(directory.Root.FullName).DriveFormat == "NTFS";

        public static bool HasAccessControlForEveryone(this DirectoryInfo directory) =>
            directory.GetAccessControl().GetAccessRules(true, true, typeof(SecurityIdentifier)).OfType<FileSystemAccessRule>()
                .Any(rule => rule.IdentityReference.Equals(Everyone) && rule.AccessControlType == AccessControlType.Allow
                             && rule.FileSystemRights.HasFlag(FileSystemRights.FullControl));

        public static void SetAccessControlForEveryone(this DirectoryInfo directory)
        {
            var security = directory.GetAccessControl();
            security.AddAccessRule(new FileSystemAccessRule(Everyone, FileSystemRights.FullControl,
                InheritanceFlags.ContainerInherit | InheritanceFlags.ObjectInherit, PropagationFlags.None, AccessControlType.Allow));
            directory.SetAccessControl(security);
        }

        private static SecurityIdentifier Everyone => new SecurityIdentifier(WellKnownSidType.WorldSid, null);

        private static void CopyDirectory(DirectoryInfo source, DirectoryInfo destination)
        {
            destination.Create();
            foreach (var file in source.EnumerateFiles())
                file.CopyTo(Path.Combine(destination.FullName, file.Name), overwrite: true);
            foreach (var folder in source.EnumerateDirectories())
                CopyDirectory(folder, new DirectoryInfo(Path.Combine(destination.FullName, folder.Name)));
        }
    }
}
