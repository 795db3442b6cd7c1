// Stand-in for Ookii.Dialogs.Wpf, which no registry here serves: the folder, open and save pickers, handed on to WPF's own Microsoft.Win32 dialogs.
using Microsoft.Win32;

namespace Ookii.Dialogs.Wpf
{
    public class VistaFolderBrowserDialog
    {
        public string SelectedPath { get; set; } = string.Empty;

        /// <summary>
        /// The system folder picker always lets the user create folders, so this setting is only kept.
        /// </summary>
        public bool ShowNewFolderButton { get; set; } = true;

        public bool? ShowDialog()
        {
            var dialog = new OpenFolderDialog { InitialDirectory = SelectedPath };
            var result = dialog.ShowDialog();
            if (result == true)
                SelectedPath = dialog.FolderName;
            return result;
        }
    }

    public abstract class VistaFileDialog
    {
        public string FileName { get; set; } = string.Empty;

        public string Filter { get; set; } = string.Empty;

        public bool? ShowDialog()
        {
            var dialog = CreateDialog();
            // A path such as "C:\Data\" or "C:\Data\run.tsv" opens the picker in that folder with that file name.
            var directory = System.IO.Path.GetDirectoryName(FileName);
            if (!string.IsNullOrEmpty(directory))
                dialog.InitialDirectory = directory;
            dialog.FileName = System.IO.Path.GetFileName(FileName);
            dialog.Filter = Filter;
            var result = dialog.ShowDialog();
            if (result == true)
                FileName = dialog.FileName;
            return result;
        }

        private protected abstract FileDialog CreateDialog();
    }

    public class VistaOpenFileDialog : VistaFileDialog
    {
        private protected override FileDialog CreateDialog() => new OpenFileDialog();
    }

    public class VistaSaveFileDialog : VistaFileDialog
    {
        public bool AddExtension { get; set; }

        public string DefaultExt { get; set; } = string.Empty;

        private protected override FileDialog CreateDialog() => new SaveFileDialog { AddExtension = AddExtension, DefaultExt = DefaultExt };
    }
}
