/*
 * Backs a device panel that switches the light, camera synchronization and auto shutter, sending
 * each request through MediatR. OnActivateAsync reads light, synchronization and auto-shutter
 * support from the domain, then allows state changes and subscribes to light and measurement
 * notifications. OnDeactivateAsync removes those subscriptions and blocks changes again. The
 * command handlers take the current toggle property as the requested state and invert it if the
 * request throws. CanChangeState gates all three commands and is set from the measurement status,
 * so the toggles are disabled while a measurement is not stopped.
 */
using System;
using System.Threading.Tasks;
using System.Windows.Input;
using Utils.Logger;
using MediatR;
using PropertyChanged;
using System.Linq;
using System.Runtime.CompilerServices;
using Privenex.Application.Requests.Cameras.Commands;
using Privenex.Application.Requests.Cameras.Queries;
using Privenex.Application.Requests.Devices.Commands.LightControl;
using Privenex.Application.Requests.Devices.Notifications;
using Privenex.Application.Requests.Devices.Queries.LightControl;
using Privenex.Application.Requests.Measurement.Queries;
using Privenex.Application.Requests.Settings.Queries;
using Privenex.Infrastructure;
using MideNia.Common.Controls.ViewModel;
using MideNia.Common.Notifications;
using MideNia.Common.Resources;
using Privenex.WpfUtils.Tasks;
using Prism.Commands;
using Prism.Mvvm;
using Utils.Wpf.Ui.Dialogs;
using Application = Privenex.Application;

namespace MideNia.Common.Devices
{
    /// <summary>
    /// The woven change notifications are what let ObservesProperty and ObservesCanExecute re-query
    /// the commands when CanChangeState or HaveLightControl changes.
    /// </summary>
    [AddINotifyPropertyChangedInterface]
    public class DeviceControlViewModel : IDeviceControlViewModel, IActivatableViewModel
    {
        private static readonly ILogger Log = LogManager.GetLogger(typeof(DeviceControlViewModel));

        private readonly IDialogService _dialogService;
        private readonly IMediator _mediator;
        private bool _isSynchronizationControlAvailable;
        private bool _isAutoShutterControlAvailable;

        public DeviceControlViewModel(IDialogService dialogService, IMediator mediator)
        {
            _dialogService = dialogService ?? throw new ArgumentNullException(nameof(dialogService));
            _mediator = mediator ?? throw new ArgumentNullException(nameof(mediator));

            // DelegateCommand takes a synchronous action, so the returned task is handed to
            // WithLogger instead of being awaited. The command can run only when changes are
            // allowed and a light control was found.
            ChangeLightStateCommand = new DelegateCommand(
                () => ChangeLightStateAsync().WithLogger(Log), 
                () => CanChangeState && HaveLightControl)
                .ObservesProperty(() => CanChangeState)
                .ObservesProperty(() => HaveLightControl);

            ChangeSynchronizationStateCommand = new DelegateCommand(
                () => ChangeSynchronizationStateAsync().WithLogger(Log))
                .ObservesCanExecute(() => CanChangeState);
            // The new IsAutoShutterEnabled value is not sent anywhere here. The command only
            // publishes CameraOrImageSetupChanged.
            ChangeAutoShutterStateCommand = new DelegateCommand(ChangeAutoShutterState).ObservesCanExecute(() => CanChangeState);
        }

        public bool HaveLightControl { get; private set; }

        public ICommand ChangeLightStateCommand { get; }

        public bool LightStateValue { get; set; }

        public bool IsSynchronizationControlEnabled { get; private set; }

        public bool ShowSynchronizationControl { get; private set; }

        public bool IsSynchronizationControlAvailable   // see SetupOverlayerView.xaml
        {
            get
            {
                return _isSynchronizationControlAvailable;
            }
            set
            {
                // Setting this to false forces the synchronization control hidden, disabled and
                // inactive. Setting it to true changes nothing else until OnActivateAsync reads
                // the domain state.
                _isSynchronizationControlAvailable = value;
                if (!_isSynchronizationControlAvailable)
                {
                    IsSynchronizationControlEnabled = false;
                    ShowSynchronizationControl = false;
                    IsSynchronizationActive = false;
                }
            }
        }

        public ICommand ChangeSynchronizationStateCommand { get; }

        public bool IsSynchronizationActive { get; set; }

        public bool ShowAutoShutterControl { get; set; }

        public bool IsAutoShutterEnabled { get; set; }

        public bool IsAutoShutterControlAvailable // see HistoryOverlayerView.xaml
        {
            get
            {
                return _isAutoShutterControlAvailable;
            }
            set
            {
                // Setting this to false hides the auto-shutter control and clears its enabled
                // flag. Setting it to true leaves both as they are.
                _isAutoShutterControlAvailable = value;
                if (!_isAutoShutterControlAvailable)
                {
                    ShowAutoShutterControl = false;
                    IsAutoShutterEnabled = false;
                }
            }
        }

        public ICommand ChangeAutoShutterStateCommand { get; }

        public bool CanChangeState { get; private set; }

        public bool IsActivated { get; set; }

        public async Task OnActivateAsync()
        {
            // The finally block runs even if a query throws, so the panel still becomes changeable
            // and subscribed. The exception still reaches the caller.
            try
            {
                await UpdateLightStateFromDomainAsync();
                if (IsSynchronizationControlAvailable)
                {
                    await UpdateSynchronizationStateFromDomainAsync();
                }

                if (IsAutoShutterControlAvailable)
                {
                    var camerasSupportingAutoShutter = await _mediator.Send(new IsCameraAutoShutterSupported());
                    ShowAutoShutterControl = camerasSupportingAutoShutter;
                }
            }
            finally
            {
                CanChangeState = true;

                EventNotifier.SubscribeUi<LightStateChangedNotification>(OnLightStateChangedNotification);
                EventNotifier.SubscribeUi<Application.Requests.Measurement.Notifications.MeasurementNotification>(OnMeasurementNotification);
            }
        }


        public Task OnDeactivateAsync()
        {
            EventNotifier.Unsubscribe<LightStateChangedNotification>(OnLightStateChangedNotification);
            EventNotifier.Unsubscribe<Application.Requests.Measurement.Notifications.MeasurementNotification>(OnMeasurementNotification);
            CanChangeState = false;
            return Task.CompletedTask;
        }


        private async Task UpdateLightStateFromDomainAsync()
        {
            // The result is a nullable bool, and null means there is no light control. For
            // example, null gives HaveLightControl false and LightStateValue false, while false
            // gives true and false.
            var state = await _mediator.Send(new TryToGetStateOfLightControl());

            HaveLightControl = state.HasValue; //see SetupOverlayerView.xaml
            LightStateValue = state == true;
        }

        private async Task ChangeLightStateAsync()
        {
            try
            {
                await _mediator.Send(new SetStateOfLightControl(LightStateValue));
            }
            catch
            {
                // The property already holds the requested state, so a failed send flips it back
                // to what the device still has. The rethrow leaves logging to the caller.
                LightStateValue = !LightStateValue;
                throw;
            }
        }

        private async Task UpdateSynchronizationStateFromDomainAsync()
        {
            // All three queries finish before the flags are computed. For example, MasterSecondary
            // with ids 1 and 2 open and master 3 gives enabled false, and shown true if the
            // cameras are synchronizable.
            var areCamerasSynchronizable = await _mediator.Send(new AreOpenCamerasSynchronizable());
            var cameraSettings = await _mediator.Send(new GetGlobalCameraSettings());
            var openCameraIds = await _mediator.Send(new GetOpenCameraIds());

            // Enabled for an external trigger or when the master camera is open, e.g. mode
            // MasterSecondary with master among the open ids gives true.
            IsSynchronizationControlEnabled = cameraSettings.SynchronizationMode != Application.Requests.Cameras.Dtos.SynchronizationModeDto.MasterSecondary ||
                                              openCameraIds.Contains(cameraSettings.MasterCameraId);

            // Shown only if cameras can be synchronized and either an external trigger is set or
            // more than one camera is open.
            ShowSynchronizationControl = areCamerasSynchronizable &&
                                         (cameraSettings.SynchronizationMode != Application.Requests.Cameras.Dtos.SynchronizationModeDto.MasterSecondary || 
                                          openCameraIds.Length > 1);

            // The actual active state is read separately from whether the control is shown or
            // enabled.
            var isCameraSynchronized = await _mediator.Send(new IsCameraSynchronizationActive());
            IsSynchronizationActive = isCameraSynchronized;
        }

        private async Task ChangeSynchronizationStateAsync()
        {
            try
            {
                // A true value means the user asked to enable synchronization. A failed enable
                // does not throw: EnableCameraSynchronizationAsync clears the flag itself and
                // skips the publish.
                if (IsSynchronizationActive)
                {
                    if (await EnableCameraSynchronizationAsync())
                    {
                        EventNotifier.Publish(new CameraOrImageSetupChanged()); // triggers calculation of heights etc.
                    }
                }
                else
                {
                    await _mediator.Send(new DisableCameraSynchronization());
                    EventNotifier.Publish(new CameraOrImageSetupChanged()); // triggers calculation of heights etc.
                }
            }
            catch
            {
                // This revert runs only for exceptions, such as a failing
                // DisableCameraSynchronization send.
                IsSynchronizationActive = !IsSynchronizationActive;
                throw;
            }

            // Auto-shutter support is queried again after every switch that did not throw.
            if (IsAutoShutterControlAvailable)
            {
                var camerasSupportingAutoShutter = await _mediator.Send(new IsCameraAutoShutterSupported());
                ShowAutoShutterControl = camerasSupportingAutoShutter;
            }
        }

        /// <summary>
        /// For read-only callers the auto-shutter refresh is skipped, but CanChangeState is always
        /// reset from the measurement status of the given method.
        /// </summary>
        public async Task UpdateStateFromDomainAsync(string methodId, bool isReadOnly)
        {
            if (!isReadOnly)
            {
                await UpdateAutoShutterStateFromDomainAsync( methodId); // to update it in saved method view
            }

            var status = await _mediator.Send(new GetMeasurementStatus(methodId));
            CanChangeState = status.IsStopped;
        }

        /// <summary>
        /// The progress dialog closes when the using block ends, before any warning is shown. A
        /// null error means success. The result is stored in IsSynchronizationActive and returned,
        /// so a failure leaves the toggle off.
        /// </summary>
        public async Task<bool> EnableCameraSynchronizationAsync()
        {
            string error;
            using (_dialogService.ShowProgressDialog(Strings.EnablingCameraSynchronization, true))
            {
                error = await _mediator.Send(new EnableCameraSynchronization());
            }

            if (error != null)
            {
                var message = Strings.FailedToEnableCameraSynchronization + Environment.NewLine + Environment.NewLine + error;
                await _dialogService.ShowInfo(Strings.Warning, message);
            }

            IsSynchronizationActive = error == null;
            return IsSynchronizationActive;
        }

        private async Task UpdateAutoShutterStateFromDomainAsync(string methodId)
        {
            // A hidden control keeps its current IsAutoShutterEnabled value.
            if (!ShowAutoShutterControl) //e.g. laser camera
            {
                return;
            }

            var state = await _mediator.Send(new GetOpenMethodCameraSetup(methodId));
            // A null camera setup counts as disabled.
            IsAutoShutterEnabled = state?.IsAutoShutterEnabled == true;
        }

        private static void ChangeAutoShutterState()
        {
            EventNotifier.Publish(new CameraOrImageSetupChanged()); // triggers calculation of heights etc.
        }

        private void OnLightStateChangedNotification(LightStateChangedNotification ntx)
        {
            // A light change reported elsewhere overwrites the toggle without sending a new
            // request.
            LightStateValue = ntx.Value;
        }

        private void OnMeasurementNotification(Application.Requests.Measurement.Notifications.MeasurementNotification ntx)
        {
            // A measurement that is running blocks all three commands until a stopped notification
            // arrives.
            CanChangeState = ntx.IsStopped;
        }
    }
}
