/*
 * Extension methods that build the settings objects for the open-file, save-file and open-folder
 * dialogs from plain arguments, pass them to the dialog service and return its result unchanged.
 */
using Utils.Wpf.Ui.Dialogs;
using IUiDialogService = Utils.Wpf.Ui.Dialogs.IDialogService;

namespace Privenex.WpfUtils
{
    public static class DialogServiceExtensions
    {
        /// <summary>
        /// Filter in the description|pattern form used by file dialogs, matching every file. It is
        /// built once, when the type is initialised, so it keeps the resource text of the culture
        /// active at that moment.
        /// </summary>
        private static readonly string DefaultFilters = $"{Resources.Strings.AllFiles}|*.*";

        public static FileDialogResult OpenFile(this IUiDialogService dialogService, string initialDirectory, string filters = "")
        {
            var settings = new OpenFileDialogSettings
            {
                InitialDirectory = initialDirectory,
                Filters = string.IsNullOrWhiteSpace(filters) ? DefaultFilters : filters
            };

            return dialogService.ShowOpenFileDialog(settings);
        }

        public static FileDialogResult SaveFile(
            this IUiDialogService dialogService,
            string initialDirectory,
            string defaultFileName,
            string defaultFileExtension,
            string filters = "")
        {
            var settings = new SaveFileDialogSettings
            {
                InitialDirectory = initialDirectory,
                InitialFile = defaultFileName,
                DefaultExtension = defaultFileExtension,
                Filters = string.IsNullOrWhiteSpace(filters) ? DefaultFilters : filters
            };

            return dialogService.ShowSaveFileDialog(settings);
        }

        public static OpenDirectoryDialogResult OpenDirectory(
            this IUiDialogService dialogService,
            string initialDirectory,
            bool createNewDirectoryEnabled = false)
        {
            var settings = new OpenDirectoryDialogSettings
            {
                InitialDirectory = initialDirectory,
                CreateNewDirectoryEnabled = createNewDirectoryEnabled
            };

            return dialogService.ShowOpenDirectoryDialog(settings);
        }
    }
}
