/*
 * Base view model for a multi-step wizard whose pages are shown in the "StepperWizardRegion" of a
 * scoped region manager. When navigated to, it blocks API commands, keeps the outer journal and
 * navigates to the entry step. Back and Continue pick a target index through overridable hooks,
 * and CurrentStepInfo changes only after the region reports a successful navigation. Finish and
 * Cancel first move to a placeholder page, then run the finish check or the cancel question under
 * the shared navigation lock. Afterwards they either leave through the outer journal or return to
 * the step they started from. Leaving the wizard closes cameras unless asked not to, resets the
 * shared data and re-allows API commands.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;
using System.Windows.Input;
using Privenex.Application.Requests.Cameras.Commands;
using Privenex.Application.Requests.Cameras.Queries;
using MideNia.Common.Navigation;
using MideNia.Common.Resources;
using MideNia.Common.Services;
using Privenex.WpfUtils;
using MediatR;
using Prism.Commands;
using Prism.Regions;
using Utils.Logger;
using Utils.Wpf.Ui.Dialogs;

namespace MideNia.Common.Wizard
{
    /// <summary>
    /// The constructor creates one T and registers it with the data locator, so every step page
    /// works on the same shared data instance.
    /// </summary>
    public abstract class StepperWizardViewModel<T> : IScopedRegionManagerAwareViewModel, INotifyPropertyChanged
        where T : class, ISharedWizardData, new()
    {
        private readonly WizardStepInfo[] _steps;
        private readonly IApiCommandAvailabilityService _apiCommandAvailabilityService;
        /// <summary>
        /// Journal of the region that showed the wizard, set in OnNavigatedTo. The default
        /// OnNavigateBackAsync uses it to return to the page before the wizard.
        /// </summary>
        private IRegionNavigationJournal _journal;
        private IRegionManager _scopedRegionManager;
        /// <summary>
        /// Set just before the wizard leaves through Finish or Cancel, so ConfirmNavigationRequest
        /// lets that outer navigation through without asking again. Cleared in OnNavigatedFrom.
        /// </summary>
        private bool _wizardIsBeingLeftViaCommand;
        private WizardStepInfo _entryStepInfo;
        private WizardStepInfo _currentStepInfo;
        private bool _keepCamerasOpenOnExit;
        /// <summary>
        /// Toggled by the UiEnabler callbacks in the command handlers while each handler runs.
        /// </summary>
        private bool _isBackInfoCommandEnabled = true;
        private bool _isCancelInfoCommandEnabled = true;
        private bool _isContinueInfoCommandEnabled = true;
        private bool _isFinishInfoCommandEnabled = true;

        public event PropertyChangedEventHandler PropertyChanged;

        protected ILogger Log { get; }
        protected IMediator Mediator { get; }
        protected IDialogService DialogService { get; }
        protected T SharedData { get; }

        protected StepperWizardViewModel(
            IMediator mediator,
            IDialogService dialogService,
            IApiCommandAvailabilityService apiCommandAvailabilityService,
            IEnumerable<WizardStepInfo> steps,
            StepperWizardSharedDataLocator dataLocator)
        {
            Log = LogManager.GetLogger(GetType());
            Mediator = mediator ?? throw new ArgumentNullException(nameof(mediator));
            DialogService = dialogService ?? throw new ArgumentNullException(nameof(dialogService));

            // The shared data exists and is registered before any step page can be reached.
            SharedData = new T();
            if (dataLocator == null) throw new ArgumentNullException(nameof(dataLocator));
            dataLocator.Register(SharedData);

            if (steps == null) throw new ArgumentNullException(nameof(steps));
            _steps = steps.ToArray();
            _apiCommandAvailabilityService = apiCommandAvailabilityService;

            // Every command can run only while a real step is current. ObservesProperty re-checks
            // this whenever CurrentStepInfo changes, so all four are disabled while the
            // placeholder page is shown.
            BackInfoCommand = new DelegateCommand(OnBack, () => CurrentStepInfo != null)
                .ObservesProperty(() => CurrentStepInfo);

            CancelInfoCommand = new DelegateCommand(OnCancelClick, () => CurrentStepInfo != null)
                .ObservesProperty(() => CurrentStepInfo);

            ContinueInfoCommand = new DelegateCommand(OnContinue, () => CurrentStepInfo != null)
                .ObservesProperty(() => CurrentStepInfo);

            FinishInfoCommand = new DelegateCommand(OnFinishClick, () => CurrentStepInfo != null)
                .ObservesProperty(() => CurrentStepInfo);
        }

        public WizardStepInfo EntryStepInfo
        {
            get => _entryStepInfo;
            private set
            {
                if (_entryStepInfo == value) return;
                _entryStepInfo = value;
                NotifyPropertyChanged();
            }
        }

        public WizardStepInfo CurrentStepInfo
        {
            get => _currentStepInfo;
            protected set
            {
                // Moves IsSelected from the old step to the new one, so at most one step is marked
                // selected.
                if (_currentStepInfo == value) return;
                if (_currentStepInfo != null)
                {
                    _currentStepInfo.IsSelected = false;
                }
                _currentStepInfo = value;
                NotifyPropertyChanged();
                if (_currentStepInfo != null)
                {
                    _currentStepInfo.IsSelected = true;
                }
            }
        }

        public IEnumerable<WizardStepInfo> StepInfos => _steps;

        public void SetScopedRegionManager(IRegionManager scopeRegionManager)
        {
            _scopedRegionManager = scopeRegionManager ?? throw new ArgumentNullException(nameof(scopeRegionManager));
        }

        /// <summary>
        /// Array.IndexOf uses WizardStepInfo.Equals, so a step matches by RegisteredViewName. A
        /// null step, or one not in the list, throws.
        /// </summary>
        private int GetStepIndex(WizardStepInfo stepInfo)
        {
            if (stepInfo == null)
            {
                throw new InvalidOperationException("StepInfo cannot be null.");
            }
            var index = System.Array.IndexOf(_steps, stepInfo);
            if (index < 0)
            {
                throw new InvalidOperationException("Current step is not selected.");
            }

            return index;
        }

        private int GetCurrentStepIndex()
        {
            return GetStepIndex(CurrentStepInfo);
        }

        /// <summary>
        /// Returns null for out-of-range indexes so that GoToStep can turn a bad target into its
        /// own error.
        /// </summary>
        private WizardStepInfo TryGetStepInfo(int index)
        {
            if (index < 0 || index >= _steps.Length)
            {
                return null;
            }

            return _steps[index];
        }

        public ICommand BackInfoCommand { get; }
        public ICommand CancelInfoCommand { get; }
        public ICommand ContinueInfoCommand { get; }
        public ICommand FinishInfoCommand { get; }

        public bool IsBackInfoCommandEnabled
        {
            get => _isBackInfoCommandEnabled;
            set
            {
                if (_isBackInfoCommandEnabled == value) return;
                _isBackInfoCommandEnabled = value;
                NotifyPropertyChanged();
            }
        }

        public bool IsCancelInfoCommandEnabled
        {
            get => _isCancelInfoCommandEnabled;
            set
            {
                if (_isCancelInfoCommandEnabled == value) return;
                _isCancelInfoCommandEnabled = value;
                NotifyPropertyChanged();
            }
        }

        public bool IsContinueInfoCommandEnabled
        {
            get => _isContinueInfoCommandEnabled;
            set
            {
                if (_isContinueInfoCommandEnabled == value) return;
                _isContinueInfoCommandEnabled = value;
                NotifyPropertyChanged();
            }
        }

        public bool IsFinishInfoCommandEnabled
        {
            get => _isFinishInfoCommandEnabled;
            set
            {
                if (_isFinishInfoCommandEnabled == value) return;
                _isFinishInfoCommandEnabled = value;
                NotifyPropertyChanged();
            }
        }

        protected bool KeepCamerasOpenOnExit
        {
            get => _keepCamerasOpenOnExit;
            set
            {
                if (_keepCamerasOpenOnExit == value) return;
                _keepCamerasOpenOnExit = value;
                NotifyPropertyChanged();
            }
        }

        /// <summary>
        /// The direction is taken from the index comparison and handed to the target page through
        /// the navigation parameters. Because CurrentStepInfo is set only in the success callback,
        /// a page that refuses navigation leaves the current step unchanged. An equal old and new
        /// index throws.
        /// </summary>
        private void GoToStep(int oldIndex, int newIndex)
        {
            var newStepInfo = TryGetStepInfo(newIndex);
            if (newStepInfo == null)
            {
                throw new InvalidOperationException("Cannot navigate, non-existing new step index.");
            }

            AsyncNavigationIntent navigationIntent;
            if (newIndex < oldIndex)
            {
                navigationIntent = AsyncNavigationIntent.Backward;
            }
            else if (newIndex > oldIndex)
            {
                navigationIntent = AsyncNavigationIntent.Forward;
            }
            else
            {
                throw new InvalidOperationException($"Index {newIndex} did not change from {oldIndex}.");
            }

            var navParams = new StepperWizardNavigationParameters(navigationIntent);
            _scopedRegionManager
                .RequestNavigate(
                    "StepperWizardRegion",
                    newStepInfo.RegisteredViewName,
                    (navRes) =>
                    {
                        // A null or false result counts as a failed navigation.
                        if (navRes.Result != null && (bool) navRes.Result)
                        {
                            CurrentStepInfo = newStepInfo;
                            // After each successful step change, the cancel question is shown
                            // again the next time the wizard is cancelled.
                            SharedData.IsCancelWizardDialogSuppressed = false;
                        }
                    },
                    navParams.ToNavigationParameter());
        }

        private void GoToEntryStep()
        {
            var entryStepIndex = GetEntryStepIndex();
            EntryStepInfo = _steps[entryStepIndex];
            // An old index of -1 makes any valid entry index count as Forward.
            GoToStep(-1, entryStepIndex);
        }

        /// <summary>
        /// The step the wizard opens on; wizards that can start later override it.
        /// </summary>
        protected virtual int GetEntryStepIndex() => 0;

        /// <summary>
        /// The step Continue goes to; wizards that skip steps override it.
        /// </summary>
        protected virtual int GetNextStepIndex(int currentStepIndex) => currentStepIndex + 1;

        /// <summary>
        /// The step Back goes to; wizards that skip steps override it.
        /// </summary>
        protected virtual int GetPreviousStepIndex(int currentStepIndex) => currentStepIndex - 1;

        /// <summary>
        /// Leaves the current step by navigating to a placeholder page. Only if that succeeds does
        /// it clear CurrentStepInfo and run the callback. If a page refuses, the callback never
        /// runs and the wizard stays where it was.
        /// </summary>
        private void GoToDummyStep(AsyncNavigationIntent intent, Action onSuccessFullNavigation)
        {
            if (onSuccessFullNavigation == null) throw new ArgumentNullException(nameof(onSuccessFullNavigation));
            var pageInfo = DummyStepperWizardPage.PageInfo;
            var navParams = new StepperWizardNavigationParameters(intent);

            _scopedRegionManager
                .RequestNavigate(
                    "StepperWizardRegion",
                    pageInfo.RegisteredViewName,
                    (navRes) =>
                    {
                        if (navRes.Result != null && (bool) navRes.Result)
                        {
                            CurrentStepInfo = null;
                            onSuccessFullNavigation();
                        }
                    },
                    navParams.ToNavigationParameter());
        }

        private void GoToFinishStep(Action onSuccessFullNavigation)
        {
            GoToDummyStep(AsyncNavigationIntent.Forward, onSuccessFullNavigation);
        }

        private void GoToCancelStep(Action onSuccessFullNavigation)
        {
            GoToDummyStep(AsyncNavigationIntent.Cancel, onSuccessFullNavigation);
        }

        private void OnBack()
        {
            using (UiEnabler.CreateWaitCursor(_ => IsBackInfoCommandEnabled = !_))
            {
                var origStepIndex = GetCurrentStepIndex();
                // With the default hook, Back from index 0 targets -1, which GoToStep rejects by
                // throwing.
                GoToStep(origStepIndex, GetPreviousStepIndex(origStepIndex));
            }
        }

        private void OnContinue()
        {
            using (UiEnabler.CreateWaitCursor(_ => IsContinueInfoCommandEnabled = !_))
            {
                var origStepIndex = GetCurrentStepIndex();
                GoToStep(origStepIndex, GetNextStepIndex(origStepIndex));
            }
        }

        private void OnFinishClick()
        {
            using (UiEnabler.CreateWaitCursor(_ => IsFinishInfoCommandEnabled = !_))
            {
                // Read before the placeholder navigation, because that navigation sets
                // CurrentStepInfo to null.
                var origStepIndex = GetStepIndex(CurrentStepInfo);
                // The async lambda runs as an async void Action. Any exception from
                // OnTryFinishAsync is logged and treated as "cannot finish".
                GoToFinishStep(async () =>
                    {
                        var canFinish = false;
                        try
                        {
                            // The check runs under SharedData.NavigationSequenceAsyncLock, so it
                            // doesn't overlap other code holding the same lock.
                            using (await SharedData.NavigationSequenceAsyncLock.LockAsync().ConfigureAwait(true))
                            {
                                canFinish = await OnTryFinishAsync().ConfigureAwait(true);
                            }
                        }
                        catch (Exception ex)
                        {
                            Log.Error("Error when finishing the wizard.", ex);
                        }

                        if (canFinish)
                        {
                            await NavigateBackAsync(false).ConfigureAwait(true);
                        }
                        else
                        {
                            // int.MaxValue as the old index makes the return to the original step
                            // a Backward navigation.
                            GoToStep(int.MaxValue, origStepIndex);
                        }
                    }
                );
            }
        }

        private void OnCancelClick()
        {
            using (UiEnabler.CreateWaitCursor(_ => IsCancelInfoCommandEnabled = !_))
            {
                // A confirmed cancel leaves the wizard with wizardCancelling true. A refused
                // cancel needs no extra action, because OnCancel has already returned to the
                // original step.
                OnCancel(
                    async () => await NavigateBackAsync(true).ConfigureAwait(true),
                    () => { }
                );
            }
        }

        /// <summary>
        /// Shared by the Cancel button and ConfirmNavigationRequest. Each caller supplies what to
        /// do when the user confirms or refuses. If IsCancelWizardDialogSuppressed is set, the
        /// question is skipped and treated as confirmed.
        /// </summary>
        private void OnCancel(Action onSuccessfulNavigation, Action onFailedNavigation)
        {
            if (onSuccessfulNavigation == null) throw new ArgumentNullException(nameof(onSuccessfulNavigation));
            if (onFailedNavigation == null) throw new ArgumentNullException(nameof(onFailedNavigation));
            var origStepIndex = GetStepIndex(CurrentStepInfo);
            GoToCancelStep(async () =>
                {
                    if (SharedData.IsCancelWizardDialogSuppressed)
                    {
                        onSuccessfulNavigation();
                        return;
                    }

                    var canCancel = false;
                    try
                    {
                        using (await SharedData.NavigationSequenceAsyncLock.LockAsync().ConfigureAwait(true))
                        {
                            canCancel = await AskForCancelAsync().ConfigureAwait(true);
                        }
                    }
                    catch (Exception ex)
                    {
                        // A failure while asking leaves canCancel false, so the wizard goes back
                        // to its original step.
                        Log.Error("Error when asking for cancellation.", ex);
                    }

                    if (canCancel)
                    {
                        onSuccessfulNavigation();
                    }
                    else
                    {
                        // The step is restored first, then the caller is told that cancelling
                        // failed.
                        GoToStep(int.MaxValue, origStepIndex);
                        onFailedNavigation();
                    }
                }
            );
        }

        private async Task<bool> AskForCancelAsync()
        {
            return (await DialogService.ShowQuestion(Common.Resources.Strings.CancelWizard, Common.Resources.Strings.CancelWizardQuestion)
                .ConfigureAwait(true))
                .IsAffirmative();
        }

        private async Task NavigateBackAsync(bool wizardCancelling)
        {
            // Must be set before navigating away, because that navigation triggers
            // ConfirmNavigationRequest.
            _wizardIsBeingLeftViaCommand = true;
            await OnNavigateBackAsync(wizardCancelling).ConfigureAwait(true);
        }

        /// <summary>
        /// The default goes back one entry in the outer journal and throws if there is none.
        /// Overrides may send the user somewhere else.
        /// </summary>
        protected virtual Task OnNavigateBackAsync(bool wizardCancelling)
        {
            if (!_journal.CanGoBack) throw new InvalidOperationException("Cannot go back where we came from.");
            _journal.GoBack();
            return Task.CompletedTask;
        }

        protected abstract Task<bool> OnTryFinishAsync();

        /// <inheritdoc />
        public async void OnNavigatedTo(NavigationContext navigationContext)
        {
            // Scoped navigation needs the region manager, so the view must call
            // SetScopedRegionManager before the first navigation arrives.
            if (_scopedRegionManager == null) throw new InvalidOperationException("Scoped Region Manager must be set in the view such as: viewModel.SetScopedRegionManager(RegionManager.GetRegionManager(TheStepperWizard));");
            // A navigation from the wizard's own page region means a page reached this view model
            // instead of the wizard host, and that is rejected.
            if (navigationContext.NavigationService.Region.Name == "StepperWizardRegion")
            {
                throw new InvalidOperationException("Navigation came from one of the wizard pages. Most likely because it inherited DataContext.");
            }

            // Balanced by AllowApiCommands in OnNavigatedFrom.
            _apiCommandAvailabilityService.BlockApiCommands();
            _journal = navigationContext.NavigationService.Journal;
            SharedData.NavigationParameters = navigationContext.Parameters;
            // The entry navigation starts under the global navigation lock taken from the
            // navigation context.
            using (await navigationContext.GetGlobalNavigationLock().LockAsync().ConfigureAwait(true))
            {
                GoToEntryStep();
            }
        }

        /// <inheritdoc />
        public bool IsNavigationTarget(NavigationContext navigationContext)
        {
            // Returning true makes Prism reuse the existing wizard instance instead of creating a
            // new one.
            return true;
        }

        /// <inheritdoc />
        public async void OnNavigatedFrom(NavigationContext navigationContext)
        {
            // Unless a subclass set KeepCamerasOpenOnExit, open cameras are stopped and then
            // closed.
            if (!_keepCamerasOpenOnExit)
            {
                var camerasAreOpen = await Mediator.Send(new IsCameraOpen(false)).ConfigureAwait(true);
                if (camerasAreOpen)
                {
                    await Mediator.Send(new StopCameras()).ConfigureAwait(true);
                    await Mediator.Send(new CloseCameras()).ConfigureAwait(true);
                }
            }

            SharedData.CleanupSteps();
            // Clearing the page journal means the next visit starts without old step history.
            _scopedRegionManager.Regions["StepperWizardRegion"].NavigationService.Journal.Clear();
            _wizardIsBeingLeftViaCommand = false;
            _journal = null;
            SharedData.NavigationParameters = null;
            SharedData.IsCancelWizardDialogSuppressed = false;
            // The keep-open request applies to one exit only.
            KeepCamerasOpenOnExit = false;
            _apiCommandAvailabilityService.AllowApiCommands();
        }

        /// <inheritdoc />
        public void ConfirmNavigationRequest(
            NavigationContext navigationContext,
            Action<bool> continuationCallback)
        {
            // Navigation started by Finish or Cancel is allowed at once. Any other outer
            // navigation runs the cancel flow first, and the user's answer is passed to the
            // callback.
            if (_wizardIsBeingLeftViaCommand)
            {
                continuationCallback(true);
                return;
            }

            OnCancel(() => continuationCallback(true), () => continuationCallback(false));
        }

        protected void NotifyPropertyChanged([CallerMemberName] string propertyName = null)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}
