/*
 * View model for configuring an analog output device: it detects devices through the detection
 * service, lists the output ranges the selected device supports, lets the user pick a range and,
 * for the V_OMIT range, a profile file, and loads, saves and applies the configuration through
 * MediatR requests. Range, profile and device choices are written straight into the inherited Dto.
 * Two lists are kept: _detectedDevices holds only what detection returned and decides
 * IsDeviceDetected, while AvailableDevices is what the view shows and may add a placeholder for a
 * saved device that was not found. Detection results flow into DeviceId, whose setter starts a
 * range refresh without awaiting it, which in turn updates SupportedAnalogRanges and may change
 * SelectedAnalogRange.
 */
using MediatR;
using Nito.Mvvm;
using Prism.Commands;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;
using System.Windows.Input;
using Privenex.Application.Requests.Devices.Commands.AnalogOutput;
using Privenex.Application.Requests.Devices.Dtos;
using Privenex.Application.Requests.Devices.Queries.AnalogOutput;
using Privenex.Application.Requests.Devices.Services;
using Privenex.Infrastructure;
using MideNia.Settings.ViewModels.DeviceConfigurations;
using Privenex.WpfUtils;
using Privenex.WpfUtils.Tasks;
using Prism.Commands;
using Utils.Logger;
using Utils.Wpf.Ui.Dialogs;
using AppRequestsStrings = Privenex.Application.Requests.Resources.Strings;
using CommonStrings = MideNia.Common.Resources.Strings;
using OutputsStrings = MideNia.Outputs.Resources.Strings;

namespace MideNia.Outputs.ViewModels
{
    public class AdvantechOutputConfigurationViewModel : AnalogOutputConfigurationViewModel<AdvantechAnalogOutputConfigurationDto>, 
        IAdvantechOutputConfigurationViewModel
    {
        private static readonly ILogger Log = LogManager.GetLogger(typeof(AdvantechOutputConfigurationViewModel));

        private readonly IMediator _mediator;
        private readonly IDialogService _dialogService;
        private readonly IDeviceDetectionService _detectionService;

        /// <summary>
        /// Devices from the last detection only; it never contains the placeholder entry that
        /// AvailableDevices may add, so IsDeviceDetected stays false for a saved device that was
        /// not actually found.
        /// </summary>
        private IReadOnlyList<AdvantechOutputDeviceInfoDto> _detectedDevices = new List<AdvantechOutputDeviceInfoDto>();
        private IReadOnlyList<AdvantechOutputDeviceInfoDto> _availableDevices = new List<AdvantechOutputDeviceInfoDto>();
        private bool _isDetectingAvailableDevices;
        private string _deviceErrorMessage = string.Empty;

        /// <summary>
        /// Options offered for the range choice; after a successful query it contains V_OMIT,
        /// otherwise it holds just the current selection.
        /// </summary>
        private IReadOnlyList<AnalogRange<AdvantechAnalogRangeDto>> _supportedAnalogRanges = new List<AnalogRange<AdvantechAnalogRangeDto>>();
        private bool _isGettingSupportedAnalogRanges;
        private string _rangeErrorMessage = string.Empty;

        /// <summary>
        /// Used to build the open-file dialog filter in BrowseProfileFile.
        /// </summary>
        private const string ProfileFileExtension = "xml";

        public AdvantechOutputConfigurationViewModel(IMediator mediator, IDialogService dialogService, IDeviceDetectionService detectionService)
        {
            _mediator = mediator;
            _dialogService = dialogService;
            _detectionService = detectionService;
            // Each command's CanExecute is re-queried when the observed property raises
            // PropertyChanged, so the setters below must raise those names; the async work is
            // passed through WithLogger with this class's logger and is not awaited by the
            // command.
            DetectAvailableDevicesCommand = new DelegateCommand(() => DetectAvailableDevices().WithLogger(Log), () => !IsDetectingAvailableDevices)
                .ObservesProperty(() => IsDetectingAvailableDevices);
            // Range querying is enabled only once the saved device ID matches a detected device.
            GetSupportedAnalogRangesCommand = new DelegateCommand(() => GetSupportedAnalogRanges().WithLogger(Log), () => IsDeviceSelected)
                .ObservesProperty(() => IsDeviceSelected);
            // Browsing for a profile file is enabled only while the V_OMIT range is selected.
            BrowseProfileFileCommand = new DelegateCommand(BrowseProfileFile, () => IsCustomAnalogRangeSelected)
                .ObservesProperty(() => IsCustomAnalogRangeSelected);
        }

        public override string DeviceName => "Advantech DAQ";
        public override DetectionDeviceTypeDto DetectionDeviceType => DetectionDeviceTypeDto.AdvantechOutput;

        public IReadOnlyList<AdvantechOutputDeviceInfoDto> AvailableDevices
        {
            get => _availableDevices;
            private set
            {
                // Reference comparison on the list, so every new list built by
                // UpdateAvailableDevices raises the notifications even when it holds the same
                // devices.
                if (Equals(_availableDevices, value))
                {
                    return;
                }
                _availableDevices = value;
                OnPropertyChanged(nameof(HasDetectedDevices));
                OnPropertyChanged(nameof(AvailableDevices));
            }
        }
        public bool HasDetectedDevices => AvailableDevices.Any();

        public bool IsDetectingAvailableDevices
        {
            get => _isDetectingAvailableDevices;
            set
            {
                if (_isDetectingAvailableDevices == value)
                {
                    return;
                }
                _isDetectingAvailableDevices = value;
                OnPropertyChanged(nameof(IsDetectingAvailableDevices));
            }
        }
        public override int? DeviceId
        {
            get => base.DeviceId;
            set
            {
                base.DeviceId = value;
                // Starts the range refresh without awaiting it, so the setter returns at once and
                // SupportedAnalogRanges changes later; this runs on every assignment, including
                // the same ID, which UpdateAvailableDevices relies on.
                NotifyTask.Create(UpdateSupportedAnalogRanges()).WithLogger(Log);

                OnPropertyChanged(nameof(IsDeviceDetected));
                OnPropertyChanged(nameof(IsDeviceSelected));
                OnPropertyChanged(nameof(ShouldShowSelectedDeviceNotDetected));
            }
        }

        /// <summary>
        /// Checks detection results rather than AvailableDevices, so the placeholder added for a
        /// missing device does not count as detected.
        /// </summary>
        private bool IsDeviceDetected => _detectedDevices.Any(d => d.Id == DeviceId);
        public bool IsDeviceSelected => DeviceId.HasValue && IsDeviceDetected;
        /// <summary>
        /// Example: saved ID 5 with detected IDs 1 and 2 and no detection error gives true; if
        /// detection failed, the error message is shown instead and this is false.
        /// </summary>
        public bool ShouldShowSelectedDeviceNotDetected => DeviceId.HasValue && !IsDeviceSelected && !HasDeviceError;

        public bool HasDeviceError => !string.IsNullOrWhiteSpace(DeviceErrorMessage);
        public string DeviceErrorMessage
        {
            get => _deviceErrorMessage;
            private set
            {
                if (string.Equals(_deviceErrorMessage, value, StringComparison.Ordinal))
                {
                    return;
                }
                _deviceErrorMessage = value;
                OnPropertyChanged(nameof(HasDeviceError));
                // ShouldShowSelectedDeviceNotDetected depends on HasDeviceError, so it has to be
                // re-raised here as well.
                OnPropertyChanged(nameof(ShouldShowSelectedDeviceNotDetected));
                OnPropertyChanged(nameof(DeviceErrorMessage));
            }
        }

        public IReadOnlyList<AnalogRange<AdvantechAnalogRangeDto>> SupportedAnalogRanges
        {
            get => _supportedAnalogRanges;
            private set
            {
                if (Equals(_supportedAnalogRanges, value))
                {
                    return;
                }
                _supportedAnalogRanges = value;
                OnPropertyChanged(nameof(SupportedAnalogRanges));
            }
        }

        public bool IsGettingSupportedAnalogRanges
        {
            get => _isGettingSupportedAnalogRanges;
            set
            {
                if (_isGettingSupportedAnalogRanges == value)
                {
                    return;
                }
                _isGettingSupportedAnalogRanges = value;
                OnPropertyChanged(nameof(IsGettingSupportedAnalogRanges));
            }
        }
        public AdvantechAnalogRangeDto SelectedAnalogRange
        {
            get => Dto.AnalogRange;
            set
            {
                if (SelectedAnalogRange == value)
                {
                    return;
                }
                Dto.AnalogRange = value;
                // The profile file belongs only to the V_OMIT range, so choosing any other range
                // clears the stored path in the Dto.
                if (value != AdvantechAnalogRangeDto.V_OMIT)
                {
                    ProfileFilePath = null;
                }

                // Raised so BrowseProfileFileCommand re-evaluates whether it can execute.
                OnPropertyChanged(nameof(IsCustomAnalogRangeSelected));
                OnPropertyChanged(nameof(SelectedAnalogRange));
            }
        }
        public bool IsCustomAnalogRangeSelected => SelectedAnalogRange == AdvantechAnalogRangeDto.V_OMIT;

        public bool HasRangeError => !string.IsNullOrWhiteSpace(RangeErrorMessage);
        public string RangeErrorMessage
        {
            get => _rangeErrorMessage;
            private set
            {
                if (string.Equals(_rangeErrorMessage, value, StringComparison.Ordinal))
                {
                    return;
                }
                _rangeErrorMessage = value;
                OnPropertyChanged(nameof(HasRangeError));
                OnPropertyChanged(nameof(RangeErrorMessage));
            }
        }

        public string? ProfileFilePath
        {
            get => Dto.ProfileFilePath;
            set
            {
                if (string.Equals(ProfileFilePath, value, StringComparison.Ordinal))
                {
                    return;
                }

                Dto.ProfileFilePath = value;
                OnPropertyChanged(nameof(ProfileFilePath));
            }
        }

        public ICommand DetectAvailableDevicesCommand { get; }
        public ICommand GetSupportedAnalogRangesCommand { get; }
        public ICommand BrowseProfileFileCommand { get; }

        /// <summary>
        /// Load, save, apply and running-state queries are all delegated to MediatR requests;
        /// applying sends only IsActive, while saving sends the whole Dto.
        /// </summary>
        protected override async Task<AdvantechAnalogOutputConfigurationDto> LoadDto() =>
            await _mediator.Send(new LoadAdvantechAnalogOutputConfiguration());
        public override async Task SaveChanges() =>
            await _mediator.Send(new SaveAdvantechConfiguration(Dto));
        public override async Task ApplyConfiguration() =>
            await _mediator.Send(new ApplyAdvantechConfiguration(IsActive));
        public override async Task<bool> IsRunning() =>
            await _mediator.Send(new IsAdvantechOutputRunning());

        private async Task DetectAvailableDevices()
        {
            // The flag disables DetectAvailableDevicesCommand until the finally block clears it,
            // which also happens when detection throws.
            IsDetectingAvailableDevices = true;
            try
            {
                // Detection runs on a thread-pool thread via Task.Run; the outer await resumes on
                // the calling context before UpdateAvailableDevices changes bound properties.
                UpdateAvailableDevices(await Task.Run(async () => await _detectionService.GetAvailableDevicesAsync(DetectionDeviceType)));
            }
            finally
            {
                IsDetectingAvailableDevices = false;
            }
        }
        public override void UpdateAvailableDevices(IReadOnlyList<DeviceInfoDto> detectedDevices)
        {
            // A failed detection arrives as an ErrorDeviceInfoDto inside the same list;
            // SingleOrDefault throws if more than one error entry has this device type.
            var detectionException = detectedDevices.OfType<ErrorDeviceInfoDto>().SingleOrDefault(e => e.Type == DetectionDeviceType);
            if (detectionException == null)
            {
                _detectedDevices = detectedDevices.OfType<AdvantechOutputDeviceInfoDto>().ToList();
                DeviceErrorMessage = string.Empty;
            }
            else
            {
                // On failure no device counts as detected, so IsDeviceSelected becomes false and
                // range queries are disabled.
                _detectedDevices = new List<AdvantechOutputDeviceInfoDto>();
                var logMessage = StringsHelper.GetDefault(CommonStrings.ResourceManager, "DetectDevicesFailed");
                Log.Error(logMessage, detectionException.Exception);
                // The UI text prefers the localized UiMessage of a LocalizableException and falls
                // back to the raw exception message, while the log line uses the resource text
                // looked up by key through StringsHelper.GetDefault.
                DeviceErrorMessage = CommonStrings.DetectDevicesFailed + Environment.NewLine + (detectionException.Exception is LocalizableException lex ? lex.UiMessage : detectionException.Exception.Message);
            }

            int? selectedDeviceId = DeviceId;
            // The detected list is shown unchanged when nothing is selected or the selection was
            // found.
            if (selectedDeviceId == null || IsDeviceDetected)
            {
                AvailableDevices = _detectedDevices;
            }
            else
            {
                // Placeholder that keeps the saved selection visible: detected IDs 1 and 2 with
                // saved ID 5 give three entries, the last labeled unknown with ID 5.
                var selectedDeviceInfo = $"{AppRequestsStrings.Unknown} ({OutputsStrings.DeviceID}: {selectedDeviceId})";
                AvailableDevices = _detectedDevices
                    .Append(new AdvantechOutputDeviceInfoDto(selectedDeviceInfo, selectedDeviceId.Value))
                    .ToList();
                var logMessage = StringsHelper.GetDefault(CommonStrings.ResourceManager, "SelectedDeviceNotDetected");
                Log.Error(logMessage);
            }
            // Reassigning the same ID reruns the DeviceId setter, which refreshes the supported
            // ranges and the dependent flags against the new detection result.
            DeviceId = selectedDeviceId;
            
            OnPropertyChanged(nameof(IsDeviceSelected));
            OnPropertyChanged(nameof(ShouldShowSelectedDeviceNotDetected));
            OnPropertyChanged(nameof(IsCustomAnalogRangeSelected));
        }

        private async Task GetSupportedAnalogRanges()
        {
            IsGettingSupportedAnalogRanges = true;
            try
            {
                var ranges = await _mediator.Send(new GetAdvantechSupportedOutputRanges(Dto));

                // V_OMIT is appended when the device does not report it, so the custom range can
                // always be chosen after a successful query.
                if (!ranges.Contains(AdvantechAnalogRangeDto.V_OMIT))
                {
                    ranges = ranges.Append(AdvantechAnalogRangeDto.V_OMIT).ToArray();
                }

                SupportedAnalogRanges = ranges.Select(r => new AnalogRange<AdvantechAnalogRangeDto>(r)).ToList();
                // Example: the device reports A and B while C is selected; the list becomes A, B,
                // V_OMIT and the selection falls back to A, whereas a selection already in the
                // list is kept.
                if (SupportedAnalogRanges.All(r => r.Range != SelectedAnalogRange))
                {
                    SelectedAnalogRange = SupportedAnalogRanges.First().Range;
                }
                RangeErrorMessage = string.Empty;
            }
            catch (Exception ex)
            {
                // On failure the list is narrowed to the current selection so the bound choice
                // still shows it.
                SetSelectedAnalogRangeOnly();
                var logMessage = StringsHelper.GetDefault(OutputsStrings.ResourceManager, "QuerySupportedRangesFailed");
                Log.Error(logMessage, ex);
                RangeErrorMessage = OutputsStrings.QuerySupportedRangesFailed + Environment.NewLine + (ex is LocalizableException lex ? lex.UiMessage : ex.Message);
            }
            finally
            {
                IsGettingSupportedAnalogRanges = false;
            }
        }

        private async Task UpdateSupportedAnalogRanges()
        {
            // Any earlier range error is cleared first so it does not linger when no query runs.
            RangeErrorMessage = string.Empty;
            if (IsDeviceDetected && IsDeviceSelected)
            {
                await GetSupportedAnalogRanges();
            }
            else
            {
                SetSelectedAnalogRangeOnly();
            }
        }

        /// <summary>
        /// One-entry list built from the current selection, used whenever ranges cannot be queried.
        /// </summary>
        private void SetSelectedAnalogRangeOnly() =>
            SupportedAnalogRanges = new[] { new AnalogRange<AdvantechAnalogRangeDto>(SelectedAnalogRange) };

        private void BrowseProfileFile()
        {
            // The filter has the form label|*.xml for the file dialog, which opens at the
            // currently stored path.
            var filter = OutputsStrings.ProfileFiles + "|*." + ProfileFileExtension;
            var result = _dialogService.OpenFile(ProfileFilePath, filter);
            // A canceled dialog or a blank file name leaves the stored path unchanged.
            if (result.Canceled || string.IsNullOrWhiteSpace(result.FileFullName))
            {
                return;
            }
            ProfileFilePath = result.FileFullName;
        }
    }
}
