/*
 * Hosts the image-adjustment step of the composite 3D calibration by delegating to one of two
 * child view models. SelectOperationalMode picks the coordinate-system-only child, pre-initialized
 * with the original calibration id, when an existing coordinate system is being modified.
 * Otherwise it picks the full child, pre-initialized with the configuration step and the pose
 * child. The choice is mirrored into SharedData.AdjustmentStep. Activation, validation, camera ids
 * and cleanup all go through SelectedAdjustmentVm, so SelectOperationalMode must run before any of
 * them. A UI timer refreshes the child's images on each tick until a failure, which pauses
 * refreshing until the message queue is dismissed or the step is reactivated.
 */
namespace MideNia.Calibration.ViewModels.Steps
{
    using System.Collections.Generic;
    using System.Linq;
    using System.Threading.Tasks;
    using System.Windows;
    using Privenex.Application.Requests.Calibration.Dtos;
    using Privenex.Infrastructure;
    using Privenex.Infrastructure.Notifications;
    using MideNia.Common.Wizard;
    using MideNia.Common.Canvas;
    using MideNia.Common.Controls.ViewModel;
    using MideNia.Common.Resources;
    using MediatR;
    using Utils.Wpf.Ui.Dialogs;

    public class Calib3dCompositeAdjustmentStepVm : StepperWizardPageViewModel<Shared3dCompositeCalibrationWizardData>, ICalib3dCompositeAdjustmentStepVm
    {
        private readonly CalibFullCompositeAdjustmentVm _calibFullCompositeAdjustmentVm;
        private readonly CalibCsOnlyCompositeAdjustmentVm _calibCsOnlyCompositeAdjustmentVm;
        private readonly IUiUpdateTimer _uiTimer;
        /// <summary>
        /// Null until SelectOperationalMode runs and again after Cleanup.
        /// </summary>
        private ICalibCompositeAdjustmentVm _selectedAdjustmentVm;
        private bool _loopErrorOccurred;

        public Calib3dCompositeAdjustmentStepVm(CalibFullCompositeAdjustmentVm calibFullCompositeAdjustmentVm, CalibCsOnlyCompositeAdjustmentVm calibCsOnlyCompositeAdjustmentVm,
            StepperWizardSharedDataLocator dataLocator, IDialogService dialogService, IMediator mediator, IUiUpdateTimer uiTimer)
            : base(dataLocator, dialogService, mediator)
        {
            _calibFullCompositeAdjustmentVm = calibFullCompositeAdjustmentVm ?? throw new System.ArgumentNullException(nameof(calibFullCompositeAdjustmentVm));
            _calibCsOnlyCompositeAdjustmentVm = calibCsOnlyCompositeAdjustmentVm ?? throw new System.ArgumentNullException(nameof(calibCsOnlyCompositeAdjustmentVm));
            _uiTimer = uiTimer ?? throw new System.ArgumentNullException(nameof(uiTimer));
        }

        public ICalibCompositeAdjustmentVm SelectedAdjustmentVm
        {
            get => _selectedAdjustmentVm;
            private set
            {
                // Assigning the same instance raises no change notification and leaves the shared
                // data untouched.
                if (Equals(_selectedAdjustmentVm, value))
                {
                    return;
                }

                _selectedAdjustmentVm = value;
                OnPropertyChanged();
                // Shared data tracks the selection, including the null set by Cleanup.
                SharedData.AdjustmentStep = value;
            }
        }

        /// <inheritdoc />
        protected override void SelectOperationalMode()
        {
            // Modifying a coordinate system needs only the original calibration's id, not the
            // configuration and pose steps.
            if (SharedData.IsModificationOfCoordinateSystem)
            {
                if (SharedData.OriginalCalibrationId == null)
                {
                    throw new System.ArgumentNullException(nameof(SharedData.OriginalCalibrationId));
                }

                _calibCsOnlyCompositeAdjustmentVm.PreInitialize(SharedData.OriginalCalibrationId);
                SelectedAdjustmentVm = _calibCsOnlyCompositeAdjustmentVm;
            }
            else
            {
                if (SharedData.ConfigurationStep == null)
                {
                    throw new System.ArgumentNullException(nameof(SharedData.ConfigurationStep));
                }

                if (SharedData.PoseDefinitionStep == null)
                {
                    throw new System.InvalidOperationException("Camera pose should be already defined.");
                }

                // The full adjustment builds on the configuration step and the pose child
                // registered by the earlier steps.
                _calibFullCompositeAdjustmentVm.PreInitialize(SharedData.ConfigurationStep, SharedData.PoseDefinitionStep);
                SelectedAdjustmentVm = _calibFullCompositeAdjustmentVm;
            }
        }

        #region overrides

        /// <inheritdoc />
        protected override async Task OnActivateAsync(bool initialize)
        {
            try
            {
                if (initialize)
                {
                    // The child is initialized only on the first activation, but it is activated
                    // each time.
                    await SelectedAdjustmentVm.InitializeAsync().ConfigureAwait(true);
                }

                await SelectedAdjustmentVm.OnActivateAsync().ConfigureAwait(true);
                // IsActivated is set only after the child's activation succeeds; if that throws,
                // the flag keeps its old value.
                SelectedAdjustmentVm.IsActivated = true;
            }
            finally
            {
                // Hooks are added in finally, so they are in place even when child activation
                // throws, and the error flag starts cleared.
                EventNotifier.SubscribeUi<MessageQueueDismissedNotification>(OnMessageQueueDismissedNotification);
                WeakEventManager<IUiUpdateTimer, UiUpdateTimerEventArgs>.AddHandler(_uiTimer, nameof(IUiUpdateTimer.Tick), UiTimerOnTick);
                _loopErrorOccurred = false;
            }
        }

        /// <inheritdoc />
        protected override async Task OnDeactivateAsync(bool commit)
        {
            // Hooks are removed before the child is touched, so no tick refreshes a child that is
            // being deactivated; this method has no finally, so this order is what guarantees the
            // removal.
            WeakEventManager<IUiUpdateTimer, UiUpdateTimerEventArgs>.RemoveHandler(_uiTimer, nameof(IUiUpdateTimer.Tick), UiTimerOnTick);
            EventNotifier.Unsubscribe<MessageQueueDismissedNotification>(OnMessageQueueDismissedNotification);
            SelectedAdjustmentVm.IsActivated = false;
            await SelectedAdjustmentVm.OnDeactivateAsync().ConfigureAwait(true);
        }

        /// <inheritdoc />
        protected override bool IsResetAoiRequired => true;

        /// <inheritdoc />
        protected override RequiredSynchronizationStatus RequiredSynchronizationStatus =>
            SharedData.IsModificationOfCoordinateSystem
            ? RequiredSynchronizationStatus.RequiresEnabled
            : RequiredSynchronizationStatus.None;

        /// <inheritdoc />
        protected override async Task<IReadOnlyList<string>> GetAllRequestedCameraIds()
        {
            var pairs = await SelectedAdjustmentVm.GetSelectedPairInfoAsync().ConfigureAwait(true);
            if (pairs.Count == 0)
            {
                throw new System.InvalidOperationException("At least one camera pair must be selected.");
            }

            // Pairs with ids A,B and A,C give A,B,C.
            return pairs.SelectMany(o => o.GetCameraIds()).Distinct().ToList();
        }

        /// <inheritdoc />
        protected override string GetValidationErrors()
        {
            return SelectedAdjustmentVm.GetValidationErrors();
        }

        /// <inheritdoc />
        protected override bool ConfirmDiscard => true;

        /// <inheritdoc />
        public override void Cleanup()
        {
            // After Cleanup, SelectedAdjustmentVm is null, so SelectOperationalMode must run again
            // before the step is used.
            SelectedAdjustmentVm.Cleanup();
            SelectedAdjustmentVm = null;
        }
        #endregion

        private void OnMessageQueueDismissedNotification(MessageQueueDismissedNotification notification)
        {
            _loopErrorOccurred = false;
        }

        private async void UiTimerOnTick(object sender, UiUpdateTimerEventArgs e)
        {
            // auto update images
            if (!IsReady || _loopErrorOccurred || SelectedAdjustmentVm.ImageCanvas == null)
            {
                return;
            }

            using (e.GetDeferral())
            {
                try
                {
                    await SelectedAdjustmentVm.RefreshShownImagesAsync().ConfigureAwait(true);
                }
                catch (System.Exception exception)
                {
                    EventNotifier.Publish(new UiUpdateErrorNotification($"{Strings.UpdateImagesFailed} {exception.Message}"));
                    Log.Error("Failed to update images.", exception);
                    // Pauses refreshing after one reported failure until dismissal or
                    // reactivation.
                    _loopErrorOccurred = true;
                }
            }
        }
    }
}
