namespace Utils.Wpf.Ui.Dialogs;

/// <summary>
/// A place in a view where the dialog service shows its dialogs; DialogHost is the one the service accepts.
/// </summary>
public interface IDialogHost
{
}
