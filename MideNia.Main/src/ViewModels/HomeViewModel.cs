/*
 * Provides the home page's action buttons by taking the menu's items for four fixed content names,
 * in that order, and keeping only the visible ones. The list is built in the constructor and
 * rebuilt each time a UserChangedNotification arrives, after the menu has been told whether an
 * administrator is logged in. The navigation callbacks do nothing, and the view model accepts
 * every navigation request.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Runtime.CompilerServices;
using Privenex.Application.Requests.Accounts.Notifications;
using Privenex.Infrastructure;
using PropertyChanged;
using Prism.Commands;
using Prism.Regions;
using static Privenex.Infrastructure.MainContentNames;

namespace MideNia.Main.ViewModels
{
    public class HomeViewModel : IHomeViewModel, INavigationAware, INotifyPropertyChanged
    {
        /// <summary>
        /// The array's order is the order of the buttons; each name must match exactly one menu
        /// item.
        /// </summary>
        private static readonly string[] ActionButtonContentNames =
            { MethodMainPage, CalibrationMainPage, SettingsPage, AboutPage };

        private readonly IMenuViewModel _menuViewModel;
        private IEnumerable<MenuItemViewModel> _visibleMenuItems;

        public event PropertyChangedEventHandler PropertyChanged;

        public IEnumerable<MenuItemViewModel> VisibleMenuItems
        {
            get => _visibleMenuItems;
            private set
            {
                if (Equals(_visibleMenuItems, value))
                    return;

                _visibleMenuItems = value;
                OnPropertyChanged();
            }
        }

        public HomeViewModel(IMenuViewModel menuViewModel)
        {
            _menuViewModel = menuViewModel ?? throw new ArgumentNullException(nameof(menuViewModel));

            EventNotifier.SubscribeUi<UserChangedNotification>(UserChanged);

            // Each call returns a new lazily evaluated sequence, so the setter's equality guard
            // does not block it and the view re-enumerates on every user change.
            VisibleMenuItems = RecreateVisibleMenuItems(menuViewModel);
        }

        public void OnNavigatedTo(NavigationContext navigationContext)
        { }

        public bool IsNavigationTarget(NavigationContext navigationContext) => true;

        public void OnNavigatedFrom(NavigationContext navigationContext)
        { }

        private void UserChanged(UserChangedNotification ntx)
        {
            // The menu is updated first so the rebuilt sequence reads its items after the change.
            _menuViewModel.UserChanged(ntx.IsAdminLoggedIn);
            VisibleMenuItems = RecreateVisibleMenuItems(_menuViewModel);
        }

        private static IEnumerable<MenuItemViewModel> RecreateVisibleMenuItems(IMenuViewModel menuViewModel)
        {
            foreach (var contentName in ActionButtonContentNames)
            {
                // Single throws if a name has no matching item or several; because this method is
                // an iterator, that happens when the sequence is enumerated, not when it is
                // created.
                var menuItemViewModel = menuViewModel.MenuItems.Single(m => m.ContentName == contentName);
                if (menuItemViewModel.IsVisible)
                    yield return menuItemViewModel;
            }
        }

        protected void OnPropertyChanged([CallerMemberName] string propertyName = null)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}
