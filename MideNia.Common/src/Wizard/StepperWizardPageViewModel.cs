/*
 * Provides the base class for wizard step view models and the registry that hands them shared
 * data. Prism calls ConfirmNavigationRequest to approve a step change, then OnNavigatedFrom on the
 * page being left and OnNavigatedTo on the page entered. Both navigation handlers hold the shared
 * data's AsyncLock while they work, so their sequences never overlap across pages that share that
 * data. Activation brings the cameras to the set the page requests, may reset their AoIs, applies
 * the page's synchronization requirement and starts the cameras, all through MediatR requests.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;
using Privenex.Application.Requests.Cameras.Commands;
using Privenex.Application.Requests.Cameras.Queries;
using MideNia.Common.Resources;
using MediatR;
using Nito.AsyncEx;
using Prism.Regions;
using Utils.Logger;
using Utils.Wpf.Ui.Dialogs;

namespace MideNia.Common.Wizard
{
    /// <summary>
    /// All pages built from the same locator with the same T get the same shared object, and with
    /// it the same lock.
    /// </summary>
    public abstract class StepperWizardPageViewModel<T> : IConfirmNavigationRequest, INotifyPropertyChanged, IWizardStepVm where T : class, ISharedWizardData {
        protected ILogger Log { get; }
        protected IDialogService DialogService { get; }
        protected IMediator Mediator { get; }
        protected T SharedData { get; }
        protected AsyncLock NavigationSequenceAsyncLock { get; }

        /// <summary>
        /// A null mediator is accepted; it is first used only once a page reports at least one
        /// requested camera.
        /// </summary>
        protected StepperWizardPageViewModel(StepperWizardSharedDataLocator dataLocator, IDialogService dialogService, IMediator mediator) {
            if (dataLocator == null) throw new ArgumentNullException(nameof(dataLocator));

            DialogService = dialogService ?? throw new ArgumentNullException(nameof(dialogService));
            Mediator = mediator;

            // Resolve throws KeyNotFoundException unless an object whose runtime type is exactly T
            // was registered before this page was constructed.
            T sharedData = dataLocator.Resolve<T>();
            NavigationSequenceAsyncLock = sharedData.NavigationSequenceAsyncLock;
            SharedData = sharedData;

            Log = LogManager.GetLogger(GetType());
        }

        /// <summary>
        /// Returning true makes Prism reuse this instance when its view is navigated to again, so
        /// page state survives a return.
        /// </summary>
        public bool IsNavigationTarget(NavigationContext navigationContext) {
            return true;
        }
        

        /// <summary>
        /// Runs as async void because Prism does not await it. Failures inside the try are logged
        /// and shown through ErrorMessage, but the parameter conversion above the try is not
        /// covered.
        /// </summary>
        public async void OnNavigatedTo(NavigationContext navigationContext) {

            var pars = navigationContext.Parameters.ToStepperWizardNavigationParameters();

            // Only forward arrival initializes. A return by any other intent skips
            // SelectOperationalMode, passes false to OnActivateAsync and resets AoIs only if the
            // cameras are reopened.
            bool initialize = pars.Intent == AsyncNavigationIntent.Forward;

            ErrorMessage = null;

            try {
                // The whole activation runs under the shared lock, so a previous page's
                // OnNavigatedFrom cannot interleave with these steps. IsReady turns true only if
                // every step completes.
                using (await NavigationSequenceAsyncLock.LockAsync().ConfigureAwait(true)) {
                    IsActivating = true;

                    if (initialize) {
                        SelectOperationalMode();
                    }

                    await OpenRequestedCamerasIfNeeded(initialize).ConfigureAwait(true);

                    await OnActivateAsync(initialize).ConfigureAwait(true);

                    IsReady = true;
                }
            } catch (Exception e) {
                Log.Error("Exception when navigated to a wizard page.", e);
                ErrorMessage = (e.InnerException ?? e).Message;
            } finally {
                IsActivating = false;
            }
        }

        /// <summary>
        /// Example: requested [c1], open [c1], IsResetAoiRequired true, initializing true. The
        /// cameras are not reopened, but they are stopped for the reset, so isCameraRunning becomes
        /// false and StartCameras is sent at the end.
        /// </summary>
        async Task OpenRequestedCamerasIfNeeded(bool initializing) {

            IReadOnlyList<string> requestedCameraIds = await GetAllRequestedCameraIds().ConfigureAwait(true);
            if (!requestedCameraIds.Any()) return;

            string[] openCameraIds = await Mediator.Send(new GetOpenCameraIds()).ConfigureAwait(true);
            bool isCameraRunning = openCameraIds.Any();

            // SequenceEqual is order-sensitive, so requested [c1, c2] against open [c2, c1] counts
            // as different and triggers a close and reopen.
            bool requiresOpenCameras = !requestedCameraIds.SequenceEqual(openCameraIds);

            // The progress dialog is disposed at the end of this block, so it covers opening and
            // AoI reset but not the synchronization or start requests that follow.
            using (DialogService.ShowProgressDialog(Strings.StartingCameras)) {
                if (requiresOpenCameras) {
                    if (isCameraRunning) {
                        await Mediator.Send(new StopCameras()).ConfigureAwait(true);
                        await Mediator.Send(new CloseCameras()).ConfigureAwait(true);
                        isCameraRunning = false;
                    }

                    await Mediator.Send(new OpenCameras(requestedCameraIds)).ConfigureAwait(true);
                }

                // An AoI reset needs stopped cameras and happens only on first activation or after
                // a reopen.
                if (IsResetAoiRequired && (initializing || requiresOpenCameras)) {
                    if (isCameraRunning) {
                        await Mediator.Send(new StopCameras()).ConfigureAwait(true);
                        isCameraRunning = false;
                    }

                    await Mediator.Send(new ResetCameraAoIs()).ConfigureAwait(true);
                }
            }
            // Sync
            bool isSynch = await Mediator.Send(new IsCameraSynchronizationActive()).ConfigureAwait(true);

            if (RequiredSynchronizationStatus == RequiredSynchronizationStatus.RequiresDisabled && isSynch) {
                await Mediator.Send(new DisableCameraSynchronization()).ConfigureAwait(true);
            } else if (RequiredSynchronizationStatus == RequiredSynchronizationStatus.RequiresEnabled && !isSynch) {
                var errorMessage = await Mediator.Send(new EnableCameraSynchronization()).ConfigureAwait(true);
                // A non-null result is treated as error text. The warning is suppressed through a
                // flag on SharedData, so later pages sharing that object skip it as well.
                if (errorMessage != null && !SharedData.IsSynchronizationWarningSuppressed) {
                    var mssg = Strings.FailedToEnableCameraSynchronization + Environment.NewLine + Environment.NewLine + errorMessage;
                    await DialogService.ShowInfo(Strings.Warning, mssg).ConfigureAwait(true);
                    SharedData.IsSynchronizationWarningSuppressed = true;
                }
            }

            // Start Camera
            if (!isCameraRunning) {
                await Mediator.Send(new StartCameras()).ConfigureAwait(true);
            }
        }


        /// <summary>
        /// Deactivation takes the same lock and clears IsReady first. Commit is true only for
        /// Forward, so Backward and Cancel both deactivate without committing.
        /// </summary>
        public async void OnNavigatedFrom(NavigationContext navigationContext) {

            var pars = navigationContext.Parameters.ToStepperWizardNavigationParameters();

            try {
                using (await NavigationSequenceAsyncLock.LockAsync().ConfigureAwait(true)) {
                    IsReady = false;

                    await OnDeactivateAsync(pars.Intent == AsyncNavigationIntent.Forward).ConfigureAwait(true);

                    if (pars.Intent == AsyncNavigationIntent.Backward) {
                        Cleanup();
                    }
                }
            } catch (Exception e) {
                Log.Error("Exception when navigated from a wizard page.", e);
                ErrorMessage = (e.InnerException ?? e).Message;
            }
        }

        /// <summary>
        /// Prism waits for continuationCallback before leaving, so each handled intent calls it
        /// once. An exception inside the try answers false and keeps the page.
        /// </summary>
        public async void ConfirmNavigationRequest(NavigationContext navigationContext, Action<bool> continuationCallback) {
            var pars = navigationContext.Parameters.ToStepperWizardNavigationParameters();

            try {
                switch(pars.Intent)
                {
                    case AsyncNavigationIntent.Forward:
                        Validate();
                        // Validate stores GetValidationErrors in ErrorMessage, so a null or
                        // whitespace result lets navigation proceed, while any other text blocks
                        // it.
                        continuationCallback(!HasErrors);
                        return;
                    case AsyncNavigationIntent.Backward:
                        bool confirmed = true;
                        if(ConfirmDiscard) {
                            confirmed = await AskForDiscardAsync().ConfigureAwait(true);
                        }
                        continuationCallback(confirmed);
                        return;
                    case AsyncNavigationIntent.Cancel:
                        continuationCallback(true);
                        return;
                }
            } catch (Exception e) {
                Log.Error("Error when navigating from a wizard step.", e);
                continuationCallback(false);
                return;
            }

            // Only an intent that no case handles reaches this throw. It lies outside the try, so
            // continuationCallback is not invoked for such an intent.
            throw new ArgumentOutOfRangeException(nameof(pars.Intent));
        }

        async Task<bool> AskForDiscardAsync() {
            return (await DialogService.ShowQuestion(Strings.DiscardChanges, Strings.DiscardChangesMsg)
                                       .ConfigureAwait(true)).IsAffirmative();
        }

        protected abstract Task OnActivateAsync(bool initialize);
        protected abstract Task OnDeactivateAsync(bool commit);


        private bool _IsReady;
        public bool IsReady {
            get {
                return _IsReady;
            }

            private set {
                if (_IsReady == value) {
                    return;
                }
                _IsReady = value;
                OnPropertyChanged();
            }
        }

        private bool _IsActivating;
        public bool IsActivating {
            get {
                return _IsActivating;
            }

            private set {
                if (_IsActivating == value) {
                    return;
                }
                _IsActivating = value;
                OnPropertyChanged();
            }
        }

        protected void Validate() {
            ErrorMessage = GetValidationErrors();
        }

        protected abstract bool IsResetAoiRequired { get; }

        protected abstract RequiredSynchronizationStatus RequiredSynchronizationStatus { get; }

        protected abstract Task<IReadOnlyList<string>> GetAllRequestedCameraIds();

        protected abstract string GetValidationErrors();
        protected virtual void SelectOperationalMode() { }

        protected abstract bool ConfirmDiscard { get; }

        public abstract void Cleanup();

        private string _ErrorMessage;
        public bool HasErrors => !string.IsNullOrWhiteSpace(ErrorMessage);

        public string ErrorMessage {
            get { return _ErrorMessage; }
            // Equality is checked ordinally. HasErrors is announced before ErrorMessage even when
            // a change, such as null to an empty string, leaves HasErrors unchanged.
            protected set {
                if (string.Equals(_ErrorMessage, value, StringComparison.Ordinal)) {
                    return;
                }

                _ErrorMessage = value;
                OnPropertyChanged(nameof(HasErrors));
                OnPropertyChanged();
            }
        }

        public event PropertyChangedEventHandler PropertyChanged;

        protected void OnPropertyChanged([CallerMemberName] string propertyName = null) {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }

        /// <summary>
        /// Sets the field and raises PropertyChanged when the value differs.
        /// </summary>
        protected void SetAndRaisePropertyChanged<TValue>(ref TValue field, TValue value, [CallerMemberName] string propertyName = null) {
            if (EqualityComparer<TValue>.Default.Equals(field, value)) {
                return;
            }

            field = value;
            OnPropertyChanged(propertyName);
        }
    }

    public class StepperWizardSharedDataLocator {
        readonly Dictionary<Type, ISharedWizardData> _registrar = new Dictionary<Type, ISharedWizardData>();

        public void Register<T>(T sharedData) where T : ISharedWizardData {
            if (sharedData == null) throw new ArgumentNullException(nameof(sharedData));

            // The key is the instance's runtime type, not T, so an object is found only through
            // Resolve of its concrete type. Registering a second object of the same type makes
            // Dictionary.Add throw ArgumentException.
            _registrar.Add(sharedData.GetType(), sharedData);
        }

        public T Resolve<T>() where T : ISharedWizardData {
            // Throws KeyNotFoundException for an unregistered type. Because every key equals its
            // object's type, the cast itself cannot fail.
            return (T) _registrar[typeof(T)];
        }
    }
}
