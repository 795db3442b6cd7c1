using Prism.Commands;

namespace MideNia.Accounts.ViewModels
{
    /// <summary>
    /// Bindable command of the sign-out panel.
    /// </summary>
    public interface ISignOutPanelViewModel
    {
        DelegateCommand SignOutCommand { get; }
    }
}
