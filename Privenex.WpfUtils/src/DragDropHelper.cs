/*
 * Helpers for drag-and-drop event handlers. Two of them set the copy effect or mark the drag-over
 * event handled, and one accepts a drop only when it holds exactly one file with a given
 * extension.
 */
using System;
using System.IO;
using System.Windows;

namespace Privenex.WpfUtils
{
    public static class DragDropHelper
    {
        public static void SetCopyEffectOnPreviewDragEnter(DragEventArgs e)
        {
            e.Effects = DragDropEffects.Copy;
        }

        public static void HandlePreviewDragOver(DragEventArgs e)
        {
            e.Handled = true;
        }

        public static string? TryHandleSingleFileDrop(DragEventArgs e, string requiredExtension)
        {
            if (!e.Data.GetDataPresent(DataFormats.FileDrop))
                return null;

            string[]? paths = e.Data.GetData(DataFormats.FileDrop) as string[];

            if (paths == null || paths.Length != 1)
                return null;

            string path = paths[0];
            // File.GetAttributes throws for a path that does not exist, and that exception
            // propagates to the caller.
            FileAttributes attr = File.GetAttributes(path);

            // Ignore folders
            if (attr.HasFlag(FileAttributes.Directory))
                return null;

            // The comparison ignores case, so with ".csv" a path ending in "Data.CSV" is returned.
            // Several files, a folder or another extension give null.
            if (path.EndsWith(requiredExtension, StringComparison.OrdinalIgnoreCase))
                return path;

            return null;
        }
    }
}
