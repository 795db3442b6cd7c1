/*
 * Base for video export dialogs. It holds the target AVI path and the selected codec, while
 * subclasses supply the available codecs. The choose command hides the dialog; OnDialogHidden then
 * opens a save-file picker in the current path's directory and stores any non-empty result with
 * the AVI extension forced. OnClosing always allows negative results and allows positive ones only
 * for a non-empty path with an extension.
 */
using System.IO;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;
using System.Collections.Generic;
using System.ComponentModel;
using System.Windows.Input;
using Prism.Commands;
using Utils.Wpf.Ui.Dialogs;
using Utils.Wpf.Ui.Dialogs.ViewModels;

namespace MideNia.Common.Dialogs
{
    public abstract class VideoExportOptionsDialogViewModelBase : HideableCustomDialogViewModel, INotifyPropertyChanged
    {
        public const string AviFileExtension = ".avi";

        private readonly IDialogService _dialogService;
        private string _exportFilePath;
        private string _selectedCodec;

        protected VideoExportOptionsDialogViewModelBase(IDialogService dialogService)
        {
            _dialogService = dialogService;
            ChooseExportFilePathCommand = new DelegateCommand(HideDialog);
        }

        /// <summary>
        /// A path without an extension is treated as a directory: "D:\videos" stays "D:\videos",
        /// and "D:\videos\a.avi" gives "D:\videos".
        /// </summary>
        private string CurrentDirectory
        {
            get
            {
                if (!Path.HasExtension(ExportFilePath))
                {
                    return ExportFilePath;
                }

                return Path.GetDirectoryName(ExportFilePath);
            }
        }

        public string ExportFilePath
        {
            get => _exportFilePath;
            set
            {
                // Ordinal comparison; setting the same path again raises no events.
                if (string.Equals(_exportFilePath, value))
                {
                    return;
                }

                _exportFilePath = value;
                OnPropertyChanged(nameof(CurrentDirectory));
                OnPropertyChanged();
            }
        }

        public ICommand ChooseExportFilePathCommand { get; }

        /// <summary>
        /// Keys become SelectedCodec values; values are display names.
        /// </summary>
        public abstract IReadOnlyDictionary<string, string> AvailableCodecs { get; }

        public string SelectedCodec
        {
            get => _selectedCodec;
            set
            {
                if (string.Equals(_selectedCodec, value))
                {
                    return;
                }

                _selectedCodec = value;
                OnPropertyChanged();
            }
        }

        public override bool OnClosing(DialogResult result)
        {
            // "D:\videos\a.avi" passes, while "D:\videos" or an empty path keeps a positive result
            // from closing.
            return result.IsNegative() || (!string.IsNullOrEmpty(ExportFilePath) && Path.HasExtension(ExportFilePath));
        }

        public override async Task OnDialogHidden()
        {
            var newExportPath = await SelectExportFile(_dialogService, CurrentDirectory).ConfigureAwait(true);
            // A cancelled or blank pick returns empty and keeps the existing path.
            if (string.IsNullOrEmpty(newExportPath))
            {
                return;
            }

            ExportFilePath = newExportPath;
        }

        private static async Task<string> SelectExportFile(IDialogService dialogService, string currentDirectory)
        {
            var settings = new SaveFileDialogSettings
            {
                CreateNewDirectoryEnabled = true,
                CurrentDirectory = currentDirectory,
                Filters = $"AVI|*{AviFileExtension}",
                ShowHiddenFilesAndDirectories = true,
            };

            var result = await dialogService.ShowSaveFileDialog(settings).ConfigureAwait(true);
            if (result.Canceled || string.IsNullOrWhiteSpace(result.FileFullName))
            {
                return string.Empty;
            }

            // Forces the extension, so "clip.mp4" becomes "clip.avi".
            return Path.ChangeExtension(result.FileFullName, AviFileExtension);
        }

        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Virtual, so subclasses can extend notification; the base class and the colored subclass
        /// both raise through it.
        /// </summary>
        protected virtual void OnPropertyChanged([CallerMemberName] string propertyName = null)
        {
            var args = new PropertyChangedEventArgs(propertyName);
            this.PropertyChanged?.Invoke(this, args);
        }
    }
}
