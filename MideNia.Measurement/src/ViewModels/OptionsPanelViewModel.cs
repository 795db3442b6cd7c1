/*
 * Extends the computation options panel with three measurement-time commands, each allowed only
 * while measurement is stopped: update output values, update used input values, and import probes
 * and settings from another method. Each command fetches data through the mediator, shows a
 * dialog, and sends an update request only when the user confirms. Activation reads licence
 * features and loads the additional camera options. It then hooks Gain edits and measurement
 * notifications, and reads the current measurement status. Deactivation removes those hooks. A
 * Gain edit sends the new gain through the mediator and publishes a camera or image setup change.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Controls;
using System.Windows.Input;
using Privenex.Application.Requests.Cameras.Commands;
using Privenex.Application.Requests.Cameras.Dtos;
using Privenex.Application.Requests.Cameras.Queries;
using Privenex.Application.Requests.Measurement.Commands;
using Privenex.Application.Requests.Measurement.Dtos;
using Privenex.Application.Requests.Measurement.Notifications;
using Privenex.Application.Requests.Measurement.Queries;
using Privenex.Application.Requests.Methods.Commands;
using Privenex.Application.Requests.Methods.Dtos;
using Privenex.Application.Requests.Methods.Factories;
using Privenex.Application.Requests.Methods.Queries;
using Privenex.Infrastructure;
using MideNia.Common.Canvas.ViewModels;
using MideNia.Common.Canvas.ViewModels.Probes.Common;
using MideNia.Common.Dialogs.ViewModels;
using MideNia.Common.Measurement.ViewModels;
using MideNia.Common.Notifications;
using MideNia.Common.Options;
using MideNia.Measurement.Resources;
using MideNia.Measurement.ViewModels.Devices;
using Privenex.WpfUtils.Tasks;
using MediatR;
using GalriNor.Types;
using Nito.Mvvm;
using Prism.Commands;
using Sentinel.Licensing;
using Utils.Logger;
using Utils.Wpf.Interfaces;
using Utils.Wpf.Ui.Dialogs;
using Utils.Wpf.Ui.Dialogs.ViewModels;

namespace MideNia.Measurement.ViewModels
{
    /// <summary>
    /// Declares its own PropertyChanged event, and every property setter in this class raises that
    /// event through OnPropertyChanged at the bottom.
    /// </summary>
    public class OptionsPanelViewModel : ComputationOptionsViewModel, IOptionsPanelViewModel, INotifyPropertyChanged
    {
        private readonly IMediator _mediator;
        private readonly IDialogService _dialogService;
        private readonly IUpdateOutputsDialogViewModel _updateOutputsDialogViewModel;
        private readonly IUpdateInputsDialogViewModel _updateInputsDialogViewModel;
        /// <summary>
        /// Holds the Gain commit that is currently running. While it is incomplete, further Gain
        /// changes are dropped, not queued, so a value set during a commit is not sent afterwards.
        /// </summary>
        private NotifyTask _commitAdditionalCameraOptionsTask;

        private static readonly ILogger Log = LogManager.GetLogger(typeof(OptionsPanelViewModel));

        public OptionsPanelViewModel(
            IMediator mediator,
            IDialogService dialogService,
            ILicenseManager licenseManager,
            IUpdateOutputsDialogViewModel updateOutputsDialogViewModel,
            IUpdateInputsDialogViewModel updateInputsDialogViewModel,
            IComputationOptionsFactory optionsFactory,
            ICorrespondenceFindingModeSelectorViewModel correspondenceFindingModeSelector)
            : base(mediator, dialogService, optionsFactory, licenseManager, correspondenceFindingModeSelector)
        {
            _mediator = mediator ?? throw new ArgumentNullException(nameof(mediator));
            _dialogService = dialogService ?? throw new ArgumentNullException(nameof(dialogService));
            _updateOutputsDialogViewModel = updateOutputsDialogViewModel ??
                                            throw new ArgumentNullException(nameof(updateOutputsDialogViewModel));
            _updateInputsDialogViewModel = updateInputsDialogViewModel ??
                                           throw new ArgumentNullException(nameof(updateInputsDialogViewModel));

            // Each command runs its async handler fire-and-forget, with failures logged.
            // ObservesCanExecute re-evaluates CanExecute when this class raises PropertyChanged
            // for IsMeasurementStopped, so all three commands enable and disable together as
            // measurement stops and starts.
            UpdateOutputsCommand = new DelegateCommand(() => OnUpdateOutputsAsync().WithLogger(Log))
                .ObservesCanExecute(() => IsMeasurementStopped);
            UpdateInputsCommand = new DelegateCommand(() => OnUpdateInputsAsync().WithLogger(Log))
                .ObservesCanExecute(() => IsMeasurementStopped);
            // The import handler also gets the dialog service in WithLogger, unlike the two update
            // commands.
            ImportProbesAndOptionsCommand = new DelegateCommand(() => OnImportProbesAndOptionsAsync().WithLogger(Log, _dialogService))
                .ObservesCanExecute(() => IsMeasurementStopped);

            // Built once here, but it is only filled from the mediator in OnActivateAsync and
            // refreshed in UpdateAdditionalCameraOptions.
            AdditionalCameraOptions =
                new AdditionalCameraOptions(_mediator, _dialogService);
        }

        public ICommand UpdateOutputsCommand { get; }

        public ICommand UpdateInputsCommand { get; }

        public ICommand ImportProbesAndOptionsCommand { get; }

        /// <summary>
        /// Set only in OnActivateAsync from the licence check, so it stays false until the panel is
        /// activated.
        /// </summary>
        public bool IsDeviceInputSupported
        {
            get => _isDeviceInputSupported;
            private set
            {
                // The equality guard keeps repeated assignments of the same value from raising
                // PropertyChanged and re-querying command state.
                if (_isDeviceInputSupported == value)
                {
                    return;
                }

                _isDeviceInputSupported = value;
                OnPropertyChanged();
            }
        }

        public bool IsMeasurementStopped
        {
            get => _isMeasurementStopped;
            set
            {
                if (_isMeasurementStopped == value)
                {
                    return;
                }

                _isMeasurementStopped = value;
                OnPropertyChanged();
            }
        }

        public bool IsReadOnly
        {
            get => _isReadOnly;
            set
            {
                if (_isReadOnly == value)
                {
                    return;
                }

                _isReadOnly = value;
                OnPropertyChanged();
            }
        }

        public IRealTimeCameraPanelViewModel CameraPanelViewModel
        {
            get => _cameraPanelViewModel;
            set
            {
                if (Equals(_cameraPanelViewModel, value))
                {
                    return;
                }

                _cameraPanelViewModel = value;
                OnPropertyChanged();
            }
        }

        public AdditionalCameraOptions AdditionalCameraOptions { get; }

        /// <summary>
        /// After the base class changes the selected marker, the camera panel's delete command
        /// re-checks CanExecute. When CameraPanelViewModel is null, the null-conditional skips the
        /// refresh.
        /// </summary>
        public override void SetSelectedMarkerViewModel(IProbeViewModel value)
        {
            base.SetSelectedMarkerViewModel(value);
            ((ICameraPanelViewModel)CameraPanelViewModel)?.DeleteProbeCommand
                ?.RaiseCanExecuteChanged();
        }

        public override async Task OnActivateAsync()
        {
            // Either the active-input or the passive-output feature is enough to count as device
            // input support.
            IsDeviceInputSupported = LicenseManager.IsFeatureAvailable(Feature.DeviceActiveInput) ||
                                     LicenseManager.IsFeatureAvailable(Feature.DevicePassiveOutput);

            // The finally block wires the Gain handler and measurement notifications and reads the
            // status even when base activation or the camera options fetch throws. The original
            // exception still propagates after the finally block runs.
            try
            {
                await base.OnActivateAsync().ConfigureAwait(true);

                var dto = await _mediator
                    .Send(new GetAdditionalCameraOptions());

                AdditionalCameraOptions.OnActivate(dto);
            }
            finally
            {
                AdditionalCameraOptions.PropertyChanged += AdditionalCameraOptionsOnPropertyChanged;

                EventNotifier.SubscribeUi<MeasurementNotification>(OnMeasurementNotification);

                // Replaces the default of true in _isMeasurementStopped with the real status for
                // the current method.
                var status = await _mediator.Send(new GetMeasurementStatus(MethodId))
                    .ConfigureAwait(true);
                IsMeasurementStopped = status.IsStopped;
            }
        }

        public override Task OnDeactivateAsync()
        {
            // Undoes the subscriptions made in OnActivateAsync, so a later activation does not
            // attach the handlers twice.
            EventNotifier.Unsubscribe<MeasurementNotification>(OnMeasurementNotification);

            AdditionalCameraOptions.PropertyChanged -= AdditionalCameraOptionsOnPropertyChanged;
            AdditionalCameraOptions.OnDeactivate();

            return base.OnDeactivateAsync();
        }

        protected override void OnCameraOrImageSetupChanged(CameraOrImageSetupChanged ntx)
        {
            base.OnCameraOrImageSetupChanged(ntx);
            // Reloads the camera options after the base handling, fire-and-forget, with failures
            // logged.
            UpdateAdditionalCameraOptions().WithLogger(Log);
        }

        private void OnMeasurementNotification(MeasurementNotification ntx)
        {
            IsMeasurementStopped = ntx.IsStopped;
        }

        private async Task OnUpdateOutputsAsync()
        {
            // All three command handlers reject a missing method, because every request below is
            // keyed by MethodId.
            if(MethodId == null)
            {
                throw new InvalidOperationException("Method must be specified.");
            }

            var outputValueConfigs = await _mediator.Send(new GetOutputValuesConfigs(MethodId))
                .ConfigureAwait(true);

            // The same dialog view model instance is reused on every invocation and re-initialised
            // with fresh configs each time.
            await _updateOutputsDialogViewModel.InitializeAsync(outputValueConfigs)
                .ConfigureAwait(true);

            var dialogResult = await _dialogService
                .ShowCustomDialog(_updateOutputsDialogViewModel)
                .ConfigureAwait(true);

            // Only an affirmative result sends the edited outputs. Any other result leaves the
            // stored configuration untouched.
            if (dialogResult.IsAffirmative())
            {
                var newDto = _updateOutputsDialogViewModel.CreateDto();
                await _mediator.Send(new UpdateOutputValues(MethodId, newDto))
                    .ConfigureAwait(true);
            }
        }

        private async Task OnUpdateInputsAsync()
        {
            if(MethodId == null)
            {
                throw new InvalidOperationException("Method must be specified.");
            }

            await _updateInputsDialogViewModel
                .InitializeDevicesAsync(MethodId)
                .ConfigureAwait(true);

            // With no active input devices, the user gets an information message and the selection
            // dialog is never shown.
            if (_updateInputsDialogViewModel.ActiveDeviceCount == 0)
            {
                await _dialogService
                    .ShowInfo(Strings.InputDevicesNone, Strings.InputDevicesNoneMsg)
                    .ConfigureAwait(true);
                return;
            }

            var dialogResult = await _dialogService
                .ShowCustomDialog(_updateInputsDialogViewModel)
                .ConfigureAwait(true);

            if (dialogResult.IsAffirmative())
            {
                var newDtos = _updateInputsDialogViewModel.CreateDtos();
                await _mediator.Send(new UpdateUsedInputValues(MethodId, newDtos))
                    .ConfigureAwait(true);
            }
        }

        private async Task OnImportProbesAndOptionsAsync()
        {
            if (MethodId == null)
            {
                throw new InvalidOperationException("Method must be specified.");
            }

            // Is3D picks between the 3D and 2D list requests, so only methods of the same kind are
            // offered.
            GetAllRealtimeMethodInfos requestInfo = Is3D
                ? new GetAllRealtimeMethodInfos3D(false)
                : new GetAllRealtimeMethodInfos2D(false);

            // Keeps only MethodFileInfoDto items and drops the current method by name. For
            // example, listing methods A and B while MethodId is A leaves only B.
            var otherMethods = (await _mediator
                    .Send(requestInfo)
                    .ConfigureAwait(true))
                .OfType<MethodFileInfoDto>()
                .Where(item => item.Name != MethodId)
                .ToList()
                .AsReadOnly();

            // An empty list ends the import with a warning instead of opening an empty dialog.
            if (otherMethods.Count == 0)
            {
                await _dialogService.ShowInfo(
                        MideNia.Common.Resources.Strings.Warning,
                        MideNia.Common.Resources.Strings.NoOtherMethodToImportFromWarning)
                    .ConfigureAwait(true);
                return;
            }

            var dialogVm = new ImportProbesRealtimeDialogViewModel(otherMethods);

            var dlgResult = await _dialogService.ShowCustomDialog(dialogVm).ConfigureAwait(true);
            // Only a negative dialog result cancels here. Every other result continues to the
            // import.
            if (dlgResult.IsNegative())
            {
                return;
            }

            // Mode is tested as a flag set. When probes are part of the import and the current
            // method already has reference probes, the user must confirm their removal, and
            // declining cancels the whole import, settings included.
            if (dialogVm.Mode.HasFlag(ImportProbesModeDto.Probes))
            {
                var refProbesDto = await _mediator
                    .Send(new GetMethodReferenceProbes(MethodId))
                    .ConfigureAwait(true);
                
                if (refProbesDto.GetAll().Any())
                {
                    var result = await _dialogService
                        .ShowQuestion(MideNia.Common.Resources.Strings.Warning, MideNia.Common.Resources.Strings.RemoveExistingProbesWarning)
                        .ConfigureAwait(true);

                    if (result.IsNegative())
                    {
                        return;
                    }
                }
            }

            // The selected method's name is the import source, and the chosen Mode decides what is
            // copied into the current method.
            await _mediator.Send(new ImportProbesAndSettingsFromMethod(dialogVm.SelectedMethod.Name, null, Is3D, dialogVm.Mode))
                .ConfigureAwait(true);
        }

        /// <summary>
        /// Uses UpdateFromDto rather than OnActivate, which only the activation path calls.
        /// </summary>
        private async Task UpdateAdditionalCameraOptions()
        {
            var dto = await _mediator
                .Send(new GetAdditionalCameraOptions());
            AdditionalCameraOptions.UpdateFromDto(dto);
        }

        private void AdditionalCameraOptionsOnPropertyChanged(
            object sender, PropertyChangedEventArgs e)
        {
            // Returns while a previous commit is still running. A null task (no commit yet) passes
            // this check.
            if (_commitAdditionalCameraOptionsTask?.IsCompleted == false)
            {
                return;
            }

            // Only Gain changes are committed. Other properties of AdditionalCameraOptions change
            // without any request.
            if (e.PropertyName != nameof(AdditionalCameraOptions.Gain))
            {
                return;
            }

            // NotifyTask wraps the commit so its completion can be tested above, and WithLogger
            // logs any failure.
            _commitAdditionalCameraOptionsTask =
                NotifyTask.Create(CommitAdditionalCameraOptions()).WithLogger(Log);
        }

        private async Task CommitAdditionalCameraOptions()
        {
            // When the camera does not support gain, nothing is sent and no setup change is
            // published.
            if (!AdditionalCameraOptions.IsGainSupported)
            {
                return;
            }

            await _mediator.Send(new SetCameraGain(AdditionalCameraOptions.Gain));

            // Publishes the setup change only after the gain request completes, so listeners see
            // the new gain.
            EventNotifier.Publish(new CameraOrImageSetupChanged());
        }

        private bool _isDeviceInputSupported;
        /// <summary>
        /// Starts true, so the commands are enabled until OnActivateAsync reads the real status.
        /// </summary>
        private bool _isMeasurementStopped = true;
        private bool _isReadOnly;
        private IRealTimeCameraPanelViewModel _cameraPanelViewModel;

        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// CallerMemberName supplies the calling property's name, which ObservesCanExecute relies
        /// on for IsMeasurementStopped.
        /// </summary>
        private void OnPropertyChanged([System.Runtime.CompilerServices.CallerMemberName] string propertyName = null)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}
