/*
 * Holds a fixed title and message for a license dialog, plus settable close-button options and
 * host. OnClosing returns true for every dialog result.
 */
using Utils.Wpf.Ui.Dialogs;
using Utils.Wpf.Ui.Dialogs.ViewModels;

namespace Privenex
{
    public class LicenseDialogViewModel : ICustomDialogViewModel
    {
        public LicenseDialogViewModel(string title, string message)
        {
            this.Title = title;
            this.Message = message;
        }

        public string Title { get; }

        public string Message { get; }

        public bool ShowCustomCloseButton { get; set; }

        public string CustomCloseButtonText { get; set; }

        public IDialogHost DialogHost { get; set; }

        public bool OnClosing(DialogResult result)
        {
            return true;
        }
    }
}
