/*
 * Defines a dialog view model exposing one editable text value.
 */
using Utils.Wpf.Ui.Dialogs.ViewModels;

namespace MideNia.Common.Dialogs
{
    public interface ITextEditDialogViewModel : ICustomDialogViewModel
    {
        string Text { get; set; }
    }
}
