/*
 * Holds the options a data-export dialog binds to: the export mode, an area export type, whether
 * only a selection is exported, and the target path. Two paths are kept apart, a file path for
 * selection-only export and a directory for exporting everything, and ExportPath switches between
 * them on ExportSelectionNotAll, so flipping that flag shows the other remembered path.
 * SelectExportPathCommand opens a file picker or a directory picker, depending on the mode, and
 * writes the chosen path back through ExportPath. OnClosing then refuses a non-cancel close until
 * a usable path is set.
 */
using System;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Input;
using Privenex.Application.Requests.Methods.Dtos;
using Privenex.Application.Requests.PostProcessMeasurement.Dtos;
using Privenex.WpfUtils;
using Privenex.WpfUtils.Tasks;
using Prism.Commands;
using Utils.Logger;
using Utils.Wpf.Ui.Dialogs;
using Utils.Wpf.Ui.Dialogs.ViewModels;

namespace MideNia.Common.Dialogs.ViewModels
{
    public class DataExportOptionsDialogViewModel : ICustomDialogViewModel, INotifyPropertyChanged
    {
        public const string TsvFileExtension = "tsv";

        private static readonly ILogger Log = LogManager.GetLogger(typeof(DataExportOptionsDialogViewModel));
        private readonly IDialogService _dialogService;
        private DataExportModeDto _exportMode = DataExportModeDto.PostponedFlush;
        private DicAreaExportTypeDto _dicAreaExportType;
        private bool _isDicAreaExportTypeVisible;
        private bool _exportSelectionNotAll;
        private bool _appendTimestampToSelectionFilename;
        private bool _showCustomCloseButton;
        private string _customCloseButtonText;
        private IDialogHost _dialogHost;
        /// <summary>
        /// Kept apart from _exportAllDirectory so each mode remembers its own path; both start from
        /// the constructor's initial file path.
        /// </summary>
        private string _selectionOnlyFilePath;
        private string _exportAllDirectory;

        public DataExportOptionsDialogViewModel(IDialogService dialogService, string initialExportFilePath, bool exportModeVisible)
        {
            _dialogService = dialogService;
            _selectionOnlyFilePath = initialExportFilePath;
            // Directory mode starts at the folder of the initial file: a path naming an existing
            // directory is kept, any other is cut to its parent, e.g. C:\data\run.tsv gives
            // C:\data.
            _exportAllDirectory = GetDirectory(initialExportFilePath);
            ExportModeVisible = exportModeVisible;
            // The command does not await the task from SelectExportPathAsync; it hands the task to
            // WithLogger together with Log and the dialog service.
            SelectExportPathCommand = new DelegateCommand(() => SelectExportPathAsync().WithLogger(Log, dialogService));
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
                OnPropertyChanged(nameof(DicAreaExportType));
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
                // IsExportOff is derived from ExportMode, so bindings to it must re-read as well.
                OnPropertyChanged(nameof(IsExportOff));
                OnPropertyChanged(nameof(ExportMode));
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
                OnPropertyChanged(nameof(IsDicAreaExportTypeVisible));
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
                // ExportPath and CurrentDirectory read a different field depending on this flag,
                // so both must be re-announced when it flips.
                OnPropertyChanged(nameof(ExportPath));
                OnPropertyChanged(nameof(CurrentDirectory));
                OnPropertyChanged(nameof(ExportSelectionNotAll));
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
                OnPropertyChanged(nameof(AppendTimestampToSelectionFilename));
            }
        }

        public bool ShowCustomCloseButton
        {
            get => _showCustomCloseButton;
            set
            {
                if (_showCustomCloseButton == value)
                {
                    return;
                }

                _showCustomCloseButton = value;
                OnPropertyChanged(nameof(ShowCustomCloseButton));
            }
        }

        public string CustomCloseButtonText
        {
            get => _customCloseButtonText;
            set
            {
                if (string.Equals(_customCloseButtonText, value, StringComparison.Ordinal))
                {
                    return;
                }

                _customCloseButtonText = value;
                OnPropertyChanged(nameof(CustomCloseButtonText));
            }
        }

        public IDialogHost DialogHost
        {
            get => _dialogHost;
            set
            {
                if (Equals(_dialogHost, value))
                {
                    return;
                }

                _dialogHost = value;
                OnPropertyChanged(nameof(DialogHost));
            }
        }

        public ICommand SelectExportPathCommand { get; }

        /// <summary>
        /// In selection mode this is the folder of the chosen file. In directory mode it is the
        /// stored directory itself, or its parent if that folder does not exist.
        /// </summary>
        public string CurrentDirectory => GetDirectory(ExportPath);

        public string ExportPath
        {
            get => ExportSelectionNotAll
                    ? _selectionOnlyFilePath
                    : _exportAllDirectory;
            set
            {
                // Compares against the path of the current mode, so an equal value is ignored and
                // raises no notifications.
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
                    // In directory mode only a directory is stored: a file path such as
                    // C:\data\out.tsv is reduced to C:\data, while an existing folder is kept as
                    // given.
                    _exportAllDirectory = GetDirectory(value);
                }

                OnPropertyChanged(nameof(CurrentDirectory));
                OnPropertyChanged(nameof(ExportPath));
            }
        }

        public bool OnClosing(DialogResult result)
        {
            // Cancel-type results always close. Otherwise a non-empty path is needed, and in
            // selection mode it must not be an existing directory, because GetDirectory then
            // returns the path itself: C:\data fails, while C:\data\out.tsv passes because its
            // directory is C:\data.
            return result.IsNegative() || !string.IsNullOrEmpty(ExportPath) && (!ExportSelectionNotAll || CurrentDirectory != ExportPath);
        }

        protected void OnPropertyChanged(string propertyName)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }

        private async Task SelectExportPathAsync()
        {
            // DialogHost must be assigned before the command runs, in either mode, even though
            // only the directory branch passes it on.
            if (DialogHost is null)
            {
                throw new System.InvalidOperationException("DialogHost is not set");
            }

            // ConfigureAwait(true) resumes on the captured context, so ExportPath is set and its
            // change events are raised there.
            var exportPath = ExportSelectionNotAll
                ? SelectExportFile(_dialogService, CurrentDirectory)
                : await SelectExportDirectory(_dialogService, DialogHost, CurrentDirectory).ConfigureAwait(true);

            // An empty result means the picker was cancelled or gave a blank name; the current
            // path is then left as it was.
            if (string.IsNullOrEmpty(exportPath))
            {
                return;
            }

            ExportPath = exportPath;
        }

        private static string SelectExportFile(IDialogService dialogService, string initialDirectory)
        {
            const string filter = "TSV|*.tsv";
            // Opens a save-file dialog at the given folder with no default file name and with the
            // tsv extension and filter; a cancel or a blank name yields an empty string.
            var fileResult = dialogService.SaveFile(initialDirectory, null, TsvFileExtension, filter);

            return fileResult.Canceled || string.IsNullOrWhiteSpace(fileResult.FileFullName)
                ? string.Empty
                : fileResult.FileFullName;
        }

        private static async Task<string> SelectExportDirectory(IDialogService dialogService, IDialogHost dialogHost, string initialDirectory)
        {
            var selectedDirectory = initialDirectory;
            // A null result means the picker has to be shown again; the loop ends once a directory
            // is accepted or the picker is cancelled.
            OpenDirectoryDialogResult result = null;
            while (result is null)
            {
                result = dialogService.OpenDirectory(selectedDirectory, true);
                if (result.Canceled || string.IsNullOrWhiteSpace(result.DirectoryFullName))
                {
                    return string.Empty;
                }

                // A folder that already holds a file whose name ends in tsv needs confirmation; a
                // folder without one is accepted at once.
                if (Directory.EnumerateFiles(result.DirectoryFullName).Any(item => item.EndsWith(TsvFileExtension)))
                {
                    var confirmResult = await dialogService.ShowQuestion(
                        dialogHost,
                        Resources.Strings.ExportData,
                        Resources.Strings.ExportDataQuestion).ConfigureAwait(true);
                    // Any answer other than affirmative reopens the picker at the folder just
                    // chosen, through the null reset below; an affirmative answer keeps result and
                    // ends the loop.
                    if (!confirmResult.IsAffirmative())
                    {
                        selectedDirectory = result.DirectoryInfo?.FullName;
                        result = null;
                    }
                }
            }

            return result.DirectoryFullName;
        }

        private static string GetDirectory(string path)
        {
            // Returns an existing directory unchanged and otherwise the parent part of the path; a
            // null path gives null from Path.GetDirectoryName.
            return !string.IsNullOrEmpty(path) && Directory.Exists(path)
                ? path
                : Path.GetDirectoryName(path);
        }
    }
}
