// Stand-in for Utils.Wpf, which no registry here serves: the dialog service as the non-WPF layers see it.
namespace Utils.Wpf.Interfaces.Dialogs
{
    public interface IDialogService
    {
        bool IsDialogOpen { get; }
    }
}
