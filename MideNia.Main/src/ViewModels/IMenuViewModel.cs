using System.Collections.Generic;

namespace MideNia.Main.ViewModels
{
    /// <summary>
    /// The shared menu: its entries, the login state they are built for, and the tracking of
    /// main-content navigation.
    /// </summary>
    public interface IMenuViewModel
    {
        IEnumerable<MenuItemViewModel> MenuItems { get; }

        void UserChanged(bool isAdminLoggedIn);

        void RegisterNavigationEvent();
    }
}
