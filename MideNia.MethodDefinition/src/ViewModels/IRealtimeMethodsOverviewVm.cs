/*
 * Extends the method tab contract with an admin login flag and an open-method command.
 */
using System.Windows.Input;

namespace MideNia.MethodDefinition.ViewModels
{
    public interface IRealtimeMethodsOverviewVm : IMethodTabVm
    {
        bool IsAdminLoggedIn { get; set; }

        ICommand OpenMethodCommand { get; }
    }
}
