/*
 * Holds one menu entry's title, icon and visibility, plus a command that navigates the main
 * content region to its content name. All values are fixed at construction, and the command can
 * execute only when the entry was created visible.
 */
using System;
using MaterialDesignThemes.Wpf;
using Prism.Commands;
using Prism.Regions;
using Privenex.WpfUtils;

namespace MideNia.Main.ViewModels
{
    public class MenuItemViewModel
    {
        public string Title { get; }

        public string ContentName { get; }

        public DelegateCommand NavigateCommand { get; }

        public bool IsVisible { get; }

        public PackIconKind Icon { get; }

        public MenuItemViewModel(IRegionManager regionManager, string contentName, string title, bool isVisible, PackIconKind icon)
        {
            if (regionManager == null)
                throw new ArgumentNullException(nameof(regionManager));

            if (string.IsNullOrEmpty(contentName))
                throw new ArgumentException($"{nameof(contentName)} cannot be empty", nameof(contentName));

            // The lambdas capture the arguments, so the command's CanExecute result never changes
            // and it needs no CanExecuteChanged.
            NavigateCommand = new DelegateCommand(() => NavigateTo(regionManager, contentName), () => isVisible);
            ContentName = contentName;
            Title = title;
            IsVisible = isVisible;
            Icon = icon;
        }

        private static void NavigateTo(IRegionManager regionManager, string contentName)
        {
            // A wait cursor is shown while RequestNavigate runs and is removed when the using
            // block disposes it.
            using (UiEnabler.CreateWaitCursor(_ => { }))
            {
                regionManager.RequestNavigate("MainContent", contentName);
            }
        }
    }
}
