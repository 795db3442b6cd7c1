/*
 * Holds the options for exporting data as TSV, either to one selection-only file or into a
 * directory for exporting everything. Two paths are kept separately. ExportSelectionNotAll picks
 * which one ExportPath reads and writes, so toggling it swaps the shown path without losing the
 * other. The choose command only hides the dialog; OnDialogHidden then opens a save-file or folder
 * picker, depending on mode, and writes any non-empty result back to ExportPath. OnClosing accepts
 * a positive result only with a usable path.
 */
using System;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;
using System.Windows.Input;
using Privenex.Application.Requests.Methods.Dtos;
using Privenex.Application.Requests.PostProcessMeasurement.Dtos;
using MideNia.Common.Resources;
using Prism.Commands;
using Utils.Wpf.Ui.Dialogs;
using Utils.Wpf.Ui.Dialogs.ViewModels;

namespace MideNia.Common.Dialogs
{
    public class DataExportOptionsDialogViewModel : HideableCustomDialogViewModel, INotifyPropertyChanged
    {
        /// <summary>
        /// Used as the save-file filter, as the extension forced onto chosen files, and to detect
        /// existing exports in a chosen folder.
        /// </summary>
        public const string TsvFileExtension = ".tsv";

        private readonly IDialogService _dialogService;
        private string _selectionOnlyFilePath;
        private string _exportAllDirectory;
        private DicAreaExportTypeDto _dicAreaExportType;
        private DataExportModeDto _exportMode = DataExportModeDto.All;
        private bool _isDicAreaExportTypeVisible;
        private bool _exportSelectionNotAll;
        private bool _appendTimestampToSelectionFilename;

        /// <summary>
        /// One initial path seeds both modes: "C:\data\out.tsv" becomes the selection path as given
        /// and "C:\data" as the export-all directory.
        /// </summary>
        public DataExportOptionsDialogViewModel(IDialogService dialogService, string initialExportFilePath, bool exportModeVisible)
        {
            _dialogService = dialogService;
            _selectionOnlyFilePath = initialExportFilePath;
            _exportAllDirectory = Path.GetDirectoryName(initialExportFilePath);
            ExportModeVisible = exportModeVisible;
            // The command only hides the dialog; the picker itself runs in OnDialogHidden.
            ChooseExportPathCommand = new DelegateCommand(this.HideDialog);
        }

        public event PropertyChangedEventHandler PropertyChanged;

        public bool ExportModeVisible { get; }

        public DicAreaExportTypeDto DicAreaExportType
        {
            get => _dicAreaExportType;
            set
            {
                if (_dicAreaExportType == value)
                {
                    return;
                }

                _dicAreaExportType = value;
                OnPropertyChanged();
            }
        }

        public DataExportModeDto ExportMode
        {
            get => _exportMode;
            set
            {
                if (_exportMode == value)
                {
                    return;
                }

                _exportMode = value;
                // IsExportOff is derived from ExportMode, so its binding is refreshed here.
                OnPropertyChanged(nameof(IsExportOff));
                OnPropertyChanged();
            }
        }

        public bool IsExportOff => ExportMode == DataExportModeDto.Off;

        public bool IsDicAreaExportTypeVisible
        {
            get => _isDicAreaExportTypeVisible;
            set
            {
                if (_isDicAreaExportTypeVisible == value)
                {
                    return;
                }

                _isDicAreaExportTypeVisible = value;
                OnPropertyChanged();
            }
        }

        public bool ExportSelectionNotAll
        {
            get => _exportSelectionNotAll;
            set
            {
                if (_exportSelectionNotAll == value)
                {
                    return;
                }

                _exportSelectionNotAll = value;
                // ExportPath and CurrentDirectory both read this flag, so their bindings must
                // re-read after a toggle.
                OnPropertyChanged(nameof(ExportPath));
                OnPropertyChanged(nameof(CurrentDirectory));
                OnPropertyChanged();
            }
        }

        public bool AppendTimestampToSelectionFilename
        {
            get => _appendTimestampToSelectionFilename;
            set
            {
                if (_appendTimestampToSelectionFilename == value)
                {
                    return;
                }

                _appendTimestampToSelectionFilename = value;
                OnPropertyChanged();
            }
        }

        public ICommand ChooseExportPathCommand { get; }

        /// <summary>
        /// A path without an extension counts as a directory and is returned as is; otherwise its
        /// parent is returned. "C:\data\out.tsv" gives "C:\data", and "C:\data" gives "C:\data".
        /// </summary>
        public string CurrentDirectory
        {
            get
            {
                if (!Path.HasExtension(ExportPath))
                {
                    return ExportPath;
                }

                return Path.GetDirectoryName(ExportPath);
            }
        }

        public string ExportPath
        {
            get
            {
                if (ExportSelectionNotAll)
                {
                    return _selectionOnlyFilePath;
                }

                return _exportAllDirectory;
            }

            set
            {
                // Compares against the path of the active mode, so re-assigning the same value
                // raises no events.
                if (string.Equals(ExportPath, value, StringComparison.Ordinal))
                {
                    return;
                }

                if (ExportSelectionNotAll)
                {
                    _selectionOnlyFilePath = value;
                }
                else
                {
                    // Export-all mode stores only directories: "C:\data\out.tsv" is kept as
                    // "C:\data".
                    _exportAllDirectory = Path.HasExtension(value) ? Path.GetDirectoryName(value) : value;
                }

                OnPropertyChanged(nameof(CurrentDirectory));
                OnPropertyChanged();
            }
        }

        public override bool OnClosing(DialogResult result)
        {
            // Negative results always pass. A positive one needs a non-empty path, and in
            // selection mode that path must also have an extension.
            return result.IsNegative() || (!string.IsNullOrEmpty(ExportPath) && (!ExportSelectionNotAll || Path.HasExtension(ExportPath)));
        }

        public override async Task OnDialogHidden()
        {
            string newExportPath;
            if (ExportSelectionNotAll)
            {
                newExportPath = await SelectExportFile(_dialogService, CurrentDirectory);
            }
            else
            {
                newExportPath = await SelectExportDirectory(_dialogService, CurrentDirectory);
            }

            // Both pickers return an empty string on cancel, which leaves the current path
            // unchanged.
            if (string.IsNullOrEmpty(newExportPath))
            {
                return;
            }

            ExportPath = newExportPath;
        }

        protected void OnPropertyChanged([CallerMemberName] string propertyName = null)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }

        private static async Task<string> SelectExportFile(IDialogService dialogService, string currentDirectory)
        {
            var settings = new SaveFileDialogSettings
            {
                CreateNewDirectoryEnabled = true,
                CurrentDirectory = currentDirectory,
                Filters = $"TSV|*{TsvFileExtension}",
                ShowHiddenFilesAndDirectories = true,
            };

            // ConfigureAwait(true) resumes on the captured context, so the later ExportPath
            // assignment notifies from there.
            var result = await dialogService.ShowSaveFileDialog(settings).ConfigureAwait(true);
            if (result.Canceled || string.IsNullOrWhiteSpace(result.FileFullName))
            {
                return string.Empty;
            }

            // Forces the extension, so "report.txt" and "report" both become "report.tsv".
            return Path.ChangeExtension(result.FileFullName, TsvFileExtension);
        }

        private static async Task<string> SelectExportDirectory(IDialogService dialogService, string currentDirectory)
        {
            var settings = new OpenDirectoryDialogSettings
            {
                CreateNewDirectoryEnabled = true,
                CurrentDirectory = currentDirectory,
            };

            OpenDirectoryDialogResult result = null;
            // Reopens the folder picker until the user cancels or keeps a folder; setting result
            // back to null restarts the loop.
            while (result == null)
            {
                result = await dialogService.ShowOpenDirectoryDialog(settings).ConfigureAwait(true);
                if (result.Canceled || string.IsNullOrWhiteSpace(result.DirectoryFullName))
                {
                    return string.Empty;
                }

                // A folder that already holds any file ending in the TSV extension triggers an
                // overwrite question first.
                if (Directory.EnumerateFiles(result.DirectoryFullName).Any(item => item.EndsWith(TsvFileExtension)))
                {
                    var overwriteResult = await dialogService.ShowQuestion(Strings.ExportData, Strings.ExportDataQuestion, null).ConfigureAwait(true);
                    if (overwriteResult.IsNegative())
                    {
                        // On a "no" answer the picker reopens at the folder just chosen.
                        settings.CurrentDirectory = result.DirectoryInfo?.FullName;
                        result = null;
                    }
                }
            }

            return result.DirectoryFullName;
        }
    }
}
