/*
 * Backs the change-password page. The panel pushes the three password fields in, and
 * ApplyNewPassword checks them locally before sending a ChangeAdminPassword request through
 * MediatR. On success it navigates MainContent to the home page. UnsuccessfulPasswordChange
 * reports any failure to the view, and PasswordChanging is set through a wait-cursor scope while
 * the request runs. OnNavigatedTo clears the fields and the flag each time the page is shown.
 */
using System;
using System.Threading.Tasks;
using MediatR;
using Prism.Commands;
using Prism.Regions;
using PropertyChanged;
using Privenex.Application.Requests.Accounts.Commands;
using Privenex.Infrastructure;
using MideNia.Accounts.Resources;
using Privenex.WpfUtils;
using Privenex.WpfUtils.Tasks;
using Utils.Logger;
using Utils.Wpf.Ui.Dialogs;

namespace MideNia.Accounts.ViewModels
{
    [AddINotifyPropertyChangedInterface]
    public class ChangeAdminPasswordViewModel : INavigationAware, IChangeAdminPasswordViewModel
    {
        private readonly IMediator _mediator;
        private readonly IRegionManager _regionManager;
        private readonly ILogger _log = LogManager.GetLogger(typeof(ChangeAdminPasswordViewModel));

        public ChangeAdminPasswordViewModel(IMediator mediator, IRegionManager regionManager, IDialogService dialogService)
        {
            _mediator = mediator ?? throw new ArgumentNullException(nameof(mediator));
            _regionManager = regionManager;
            // CanExecute is false while PasswordChanging is true, and ObservesProperty re-queries
            // it whenever that property changes, so the command is disabled during a request.
            ApplyNewPassword = new DelegateCommand(() => OnApplyNewPassword().WithLogger(_log, dialogService, Strings.FailedChangeAdminPassword), () => !PasswordChanging).ObservesProperty(() => PasswordChanging);
        }

        private async Task OnApplyNewPassword()
        {
            // Fails without contacting the mediator: for example, "abc" in NewPassword with "abd"
            // in ConfirmPassword sets the flag and returns.
            if (String.IsNullOrEmpty(CurrentPassword) || String.IsNullOrEmpty(NewPassword) || NewPassword != ConfirmPassword)
            {
                UnsuccessfulPasswordChange = true;
                return;
            }

            // The callback receives the busy state, and the using block disposes the scope even if
            // Send throws.
            using (UiEnabler.CreateWaitCursor(passwordChanging => PasswordChanging = passwordChanging))
            {
                // ConfigureAwait(true) resumes on the captured context, so the bound flag and the
                // navigation are updated on the UI thread.
                bool result = await _mediator.Send(new ChangeAdminPassword(CurrentPassword, NewPassword)).ConfigureAwait(true);
                UnsuccessfulPasswordChange = !result;
                if (result)
                {
                    _regionManager.RequestNavigate("MainContent", MainContentNames.HomePage);
                }
            }
        }

        public DelegateCommand ApplyNewPassword { get; }

        public string CurrentPassword { get; set; }

        public string NewPassword { get; set; }

        public string ConfirmPassword { get; set; }

        public bool UnsuccessfulPasswordChange { get; private set; }

        private bool PasswordChanging { get; set; }

        public void OnNavigatedTo(NavigationContext navigationContext)
        {
            UnsuccessfulPasswordChange = false;
            CurrentPassword = null;
            NewPassword = null;
            ConfirmPassword = null;
        }

        public bool IsNavigationTarget(NavigationContext navigationContext)
        {
            return true;
        }

        public void OnNavigatedFrom(NavigationContext navigationContext)
        {
        }
    }
}
