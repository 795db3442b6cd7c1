// Stand-in for Prism.Wpf (dialog service), which no registry here serves: the dialog button results, the only part of this namespace a file names.
namespace Prism.Services.Dialogs
{
    public enum ButtonResult
    {
        None = 0,
        OK = 1,
        Cancel = 2,
        Yes = 6,
        No = 7
    }
}
