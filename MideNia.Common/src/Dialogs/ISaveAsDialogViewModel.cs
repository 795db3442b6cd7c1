/*
 * Defines a save-as dialog's editable file name and the names already taken.
 */
using Utils.Wpf.Ui.Dialogs.ViewModels;

namespace MideNia.Common.Dialogs
{
    public interface ISaveAsDialogViewModel : ICustomDialogViewModel
    {
        string FileName { get; set; }
        string[] ExistingFileNames { get; set; }
    }
}
