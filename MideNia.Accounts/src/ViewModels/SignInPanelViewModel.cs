/*
 * Backs a sign-in panel: the bound Password enables the sign-in command, which sends a TrySignIn
 * request through MediatR with the password and the stay-signed-in flag. A failed result sets
 * UnsuccessfulSignIn, and a successful one navigates the MainContent region to the home page. Each
 * navigation to the panel clears the password and the failure flag. Property setters skip
 * unchanged values and raise PropertyChanged only on a real change.
 */
using Privenex.Application.Requests.Accounts.Commands;
using Privenex.Application.Requests.Accounts.Dtos;
using Privenex.Infrastructure;
using MideNia.Accounts.Resources;
using Privenex.WpfUtils.Tasks;
using MediatR;
using Prism.Commands;
using Prism.Regions;
using System;
using System.ComponentModel;
using System.Linq.Expressions;
using System.Threading.Tasks;
using Utils.Logger;
using Utils.Wpf.Ui.Dialogs;

namespace MideNia.Accounts.ViewModels
{
    public class SignInPanelViewModel : ISignInPanelViewModel, INavigationAware, INotifyPropertyChanged
    {
        private readonly IMediator _mediator;

        private readonly IRegionManager _regionManager;

        private readonly ILogger _log = LogManager.GetLogger(typeof(SignInPanelViewModel));

        private String password;

        private bool unsuccessfulSignIn;

        private bool staySignedIn;

        public SignInPanelViewModel(IMediator mediator, IRegionManager regionManager, IDialogService dialogService)
        {
            _mediator = mediator ?? throw new ArgumentNullException(nameof(mediator));
            _regionManager = regionManager ?? throw new ArgumentNullException(nameof(regionManager));
            // The command is enabled only while Password is non-empty, and ObservesProperty
            // re-evaluates that whenever Password raises PropertyChanged. The task from SignIn is
            // passed to WithLogger together with the logger, the dialog service and the
            // FailedLogIn string.
            SignInCommand = new DelegateCommand(() => SignIn().WithLogger(_log, dialogService, Strings.FailedLogIn), () => !string.IsNullOrEmpty(Password))
                            .ObservesProperty(() => Password);
        }

        [field: NonSerialized]
        public event PropertyChangedEventHandler PropertyChanged;

        #region Interface ISignInPanelViewModel

        public DelegateCommand SignInCommand { get; }

        public String Password
        {
            get => this.password;
            set
            {
                // The ordinal comparison means that setting the same text again raises no event,
                // so the command is not re-queried needlessly.
                if (String.Equals(this.password, value, StringComparison.Ordinal)) return;
                this.password = value;
                this.RaisePropertyChanged(new PropertyChangedEventArgs(nameof(Password)));
            }
        }

        public bool UnsuccessfulSignIn
        {
            get => this.unsuccessfulSignIn;

            // The setter is private, so only SignIn and OnNavigatedTo change this flag.
            private set
            {
                if (this.unsuccessfulSignIn == value) return;
                this.unsuccessfulSignIn = value;
                this.RaisePropertyChanged(new PropertyChangedEventArgs(nameof(UnsuccessfulSignIn)));
            }
        }

        public bool StaySignedIn
        {
            get => this.staySignedIn;
            set
            {
                if (this.staySignedIn == value) return;
                this.staySignedIn = value;
                this.RaisePropertyChanged(new PropertyChangedEventArgs(nameof(StaySignedIn)));
            }
        }

        #endregion Interface ISignInPanelViewModel

        #region Interface INavigationAware

        public void OnNavigatedTo(NavigationContext navigationContext)
        {
            // Resetting on every arrival clears the previous attempt, and setting Password to null
            // also disables SignInCommand.
            Password = null;
            UnsuccessfulSignIn = false;
        }

        /// <summary>
        /// Returning true lets the region reuse this instance instead of creating a new one.
        /// </summary>
        public bool IsNavigationTarget(NavigationContext navigationContext) => true;

        public void OnNavigatedFrom(NavigationContext navigationContext)
        {
            // Nothing to do.
        }

        #endregion Interface INavigationAware

        protected void RaisePropertyChanged(PropertyChangedEventArgs eventArgs)
        {
            PropertyChanged?.Invoke(this, eventArgs);
        }

        private async Task SignIn()
        {
            SignInCredentials signInCredentials = new(Password);
            // ConfigureAwait(true) resumes on the captured context, such as the UI thread, so the
            // property change and navigation below run there.
            bool signInSuccessful = await _mediator.Send(new TrySignIn(signInCredentials, staySignedIn)).ConfigureAwait(true);
            UnsuccessfulSignIn = !signInSuccessful;
            // On failure the panel stays put, with UnsuccessfulSignIn true until the next
            // navigation here or a successful attempt.
            if (signInSuccessful) _regionManager.RequestNavigate("MainContent", MainContentNames.HomePage);
        }
    }

    public interface ISignInPanelViewModel
    {
        String Password { get; set; }
    }
}
