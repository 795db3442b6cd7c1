/*
 * Configures an Advantech DAQ analog input. The configuration DTO is loaded, saved and tested
 * through mediator requests, and device detection runs on a background task. Detection results
 * pass through UpdateAvailableDevices, which records the detected devices and any error message.
 * When the configured DeviceId was not detected, it also appends a placeholder entry so the
 * current choice stays visible. The selection is stored only as DeviceId, and SelectedDevice is
 * looked up from the available list on each read. Sampling settings write straight into Dto and
 * raise change notices for the averaging values derived from them.
 */
using Sentinel.Licensing;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Input;
using Privenex.Application.Requests.Devices.Commands.AnalogInput;
using Privenex.Application.Requests.Devices.Dtos;
using Privenex.Application.Requests.Devices.Queries.AnalogInput;
using Privenex.Application.Requests.Devices.Services;
using Privenex.Infrastructure;
using MideNia.Outputs.Resources;
using Privenex.WpfUtils;
using Privenex.WpfUtils.Tasks;
using MediatR;
using Prism.Commands;
using Utils.Logger;
using Utils.Wpf.Ui.Dialogs;

namespace MideNia.Outputs.ViewModels
{
  public class AdvantechInputConfigurationViewModel : AnalogInputConfigurationViewModel<AdvantechAnalogInputConfigurationDto>
  {
    private static readonly ILogger Log = LogManager.GetLogger(typeof(AdvantechInputConfigurationViewModel));

    private readonly IMediator _mediator;
    private readonly IDialogService _dialogService;
    private readonly IDeviceDetectionService _detectionService;
    private const string ProfileFileExtension = "xml";


    private bool _isDetectingAvailableDevices;

    /// <summary>
    /// Holds only what the last detection reported, while _availableDevices may also carry the
    /// placeholder. Both start empty so the Any and lookup calls have a list to work on before any
    /// detection has run.
    /// </summary>
    private IReadOnlyList<AdvantechInputDeviceInfoDto> _detectedDevices = new List<AdvantechInputDeviceInfoDto>();
    private IReadOnlyList<AdvantechInputDeviceInfoDto> _availableDevices = new List<AdvantechInputDeviceInfoDto>();
    private string _deviceErrorMessage = string.Empty;
    public AdvantechInputConfigurationViewModel(ILicenseManager licenseManager, IMediator mediator, IDialogService dialogService, IDeviceDetectionService detectionService) : base(licenseManager)
    {
      _mediator = mediator;
      _dialogService = dialogService;
      _detectionService = detectionService;

      // The detect command is disabled while a detection runs, and ObservesProperty re-checks that
      // when the flag changes, so detections cannot overlap. Browsing for a profile is enabled
      // only for a device that was really detected.
      OnClickDetectAvailableDevicesCommand = new DelegateCommand(() => DetectAvailableDevices().WithLogger(Log), () => !IsDetectingAvailableDevices)
        .ObservesProperty(() => IsDetectingAvailableDevices);
      BrowseProfileFileCommand = new DelegateCommand(BrowseProfileFile, () => IsDeviceSelected)
        .ObservesProperty(() => IsDeviceSelected);
    }
    public override string DeviceName => "Advantech DAQ";
    public override DetectionDeviceTypeDto DetectionDeviceType => DetectionDeviceTypeDto.AdvantechInput;
    public IReadOnlyList<AdvantechInputDeviceInfoDto> AvailableDevices
      {
        get => _availableDevices;
        private set
          {
            // Lists do not override Equals, so this compares references, and any new list instance
            // counts as a change. The dependent properties are all computed from this list, so
            // they are raised together.
            if(Equals(_availableDevices, value))
              return;
            _availableDevices = value;
            OnPropertyChanged(nameof(HasDetectedDevices));
            OnPropertyChanged(nameof(SelectedDevice));
            OnPropertyChanged(nameof(IsDeviceSelected));
            OnPropertyChanged(nameof(ShouldShowSelectedDeviceNotDetected));
            OnPropertyChanged(nameof(AvailableDevices));
          }
      }
      public bool HasDetectedDevices => AvailableDevices.Any();

      public bool IsDetectingAvailableDevices
      {
        get => _isDetectingAvailableDevices;
        set
          {
            if(_isDetectingAvailableDevices == value)
              return;
            _isDetectingAvailableDevices = value;
            OnPropertyChanged(nameof(IsDetectingAvailableDevices));
          }
      }
      public AdvantechInputDeviceInfoDto? SelectedDevice
      {
        // Expects unique Ids in the list, because SingleOrDefault throws when two entries match
        // DeviceId.
        get => AvailableDevices.SingleOrDefault(d => d.Id == DeviceId);
        set
          {
            if(Equals(SelectedDevice, value))
              return;
            // Assigning null clears DeviceId, so nothing is selected.
            DeviceId = value?.Id;
            OnPropertyChanged(nameof(IsDeviceSelected));
            OnPropertyChanged(nameof(ShouldShowSelectedDeviceNotDetected));
            OnPropertyChanged(nameof(SelectedDevice));
          }
      }
      public override int? DeviceId => base.DeviceId;

      private bool IsDeviceDetected => _detectedDevices.Any(d => d.Id == DeviceId);

      /// <summary>
      /// Returns false for the placeholder. Example: DeviceId 3 is saved and detection returns ids
      /// 1 and 2. The placeholder with id 3 is then selected, this returns false and browsing is
      /// disabled.
      /// </summary>
      public bool IsDeviceSelected => SelectedDevice?.Id != null && IsDeviceDetected;

      /// <summary>
      /// Stays hidden while a detection error is shown, so the user sees the error instead of the
      /// not-detected notice.
      /// </summary>
      public bool ShouldShowSelectedDeviceNotDetected => DeviceId.HasValue && !IsDeviceSelected && !HasDeviceError;

      public bool HasDeviceError => !string.IsNullOrWhiteSpace(DeviceErrorMessage);

      public string DeviceErrorMessage
      {
        get => _deviceErrorMessage;
        private set
          {
            if(string.Equals(_deviceErrorMessage, value, StringComparison.Ordinal))
              return;
            _deviceErrorMessage = value;
            OnPropertyChanged(nameof(HasDeviceError));
            OnPropertyChanged(nameof(ShouldShowSelectedDeviceNotDetected));
            OnPropertyChanged(nameof(DeviceErrorMessage));
          }
      }
      public string ProfileFilePath
      {
        get => Dto.ProfileFilePath;
        set
          {
            if(string.Equals(ProfileFilePath, value, StringComparison.Ordinal))
              return;
            Dto.ProfileFilePath = value;
            OnPropertyChanged(nameof(ProfileFilePath));
          }
      }
      public double SamplingRateHz
      {
        get => Dto.SamplingRateHz;
        set
          {
            if(SamplingRateHz == value)
              return;
            Dto.SamplingRateHz = value;
            OnPropertyChanged(nameof(AveragingPeriodMs));
            OnPropertyChanged(nameof(AveragingFrequencyHz));
            OnPropertyChanged(nameof(SamplingRateHz));
          }
      }
      public int SampleCount
      {
        get => Dto.SampleCount;
        set
          {
            if(SampleCount == value)
              return;
            Dto.SampleCount = value;
            OnPropertyChanged(nameof(AveragingPeriodMs));
            OnPropertyChanged(nameof(AveragingFrequencyHz));
            OnPropertyChanged(nameof(SampleCount));
          }
      }
      /// <summary>
      /// Both use double division. At 1000 Hz with 50 samples, the period is 1000/1000*50 = 50 ms
      /// and the frequency is 1000/50 = 20 Hz. A zero sample count makes the frequency Infinity,
      /// and a zero rate makes the period Infinity, rather than throwing.
      /// </summary>
      public double AveragingPeriodMs => 1000.0 / SamplingRateHz * SampleCount;
      public double AveragingFrequencyHz => SamplingRateHz / SampleCount;
      public ICommand OnClickDetectAvailableDevicesCommand { get; }
      public ICommand BrowseProfileFileCommand { get; }
      /// <summary>
      /// Rebuilds ChannelConfigs from the freshly loaded DTO, giving each channel view model its
      /// zero-based position as index.
      /// </summary>
      protected override async Task<AdvantechAnalogInputConfigurationDto> LoadDto()
    {
      var dto = await _mediator.Send(new LoadAdvantechAnalogInputConfiguration());
      ChannelConfigs.Clear();
      foreach (var channelConfig in dto.GetChannels().Select((chDto, i) => new AnalogInputChannelConfigurationViewModel(i, chDto))) ChannelConfigs.Add(channelConfig);
      return dto;
    }

    public override async Task SaveChanges()
    => await _mediator.Send(new SaveAdvantechAnalogInputConfiguration(Dto));

    public override async Task TestConnection()
        => await _mediator.Send(new TestAdvantechAnalogInputConfiguration(Dto));
    private async Task DetectAvailableDevices()
        {
          IsDetectingAvailableDevices = true;
          try
            {
              // Task.Run keeps the detection work off the calling thread. The outer await resumes
              // on the calling context before the results update bound properties.
              var detectedDevices = await Task.Run(async () => await _detectionService.GetAvailableDevicesAsync(DetectionDeviceType));
              UpdateAvailableDevices(detectedDevices);
            }
          finally
            {
              // Runs even when detection throws, so the command is enabled again.
              IsDetectingAvailableDevices = false;
            }

      }

      public override void UpdateAvailableDevices(IReadOnlyList<DeviceInfoDto> detectedDevices)
      {
        // Only an error entry for this device type counts. More than one such entry makes
        // SingleOrDefault throw.
        var errorDevice = detectedDevices
          .OfType<ErrorDeviceInfoDto>()
          .SingleOrDefault(e => e.Type == DetectionDeviceType);
        if(errorDevice == null)
        {
          _detectedDevices = detectedDevices.OfType<AdvantechInputDeviceInfoDto>().ToList();
          DeviceErrorMessage = string.Empty;
        }
        else
        {
          // A failed detection empties the detected list, so a configured DeviceId falls through
          // to the placeholder branch below.
          _detectedDevices = new List<AdvantechInputDeviceInfoDto>();
          // The log uses the default-culture text, while the user sees the localized text plus the
          // exception's UI message when one is provided.
          var defaultLogMessage = Common.Resources.Strings.ResourceManager.GetDefault(nameof(Common.Resources.Strings.DetectDevicesFailed));
          Log.Error(defaultLogMessage, errorDevice.Exception);
          var userMessage = errorDevice.Exception is LocalizableException localizable ? localizable.UiMessage : errorDevice.Exception.Message;
          DeviceErrorMessage = Common.Resources.Strings.DetectDevicesFailed + Environment.NewLine + userMessage;
        }
        
        // With no configured device, or one that was found, the list is shown as is. Otherwise a
        // placeholder labelled from the Unknown and DeviceID resources and the id is appended, so
        // SelectedDevice still resolves.
        if(DeviceId == null || IsDeviceDetected)
          AvailableDevices = _detectedDevices;
        else
        {
          var deviceInfo = string.Format("{0} ({1}: {2})", Privenex.Application.Requests.Resources.Strings.Unknown, Strings.DeviceID, DeviceId);
          AvailableDevices = _detectedDevices.Append(new AdvantechInputDeviceInfoDto(deviceInfo, DeviceId.Value)).ToList();
          var defaultLogMessage = Common.Resources.Strings.ResourceManager.GetDefault(nameof(Common.Resources.Strings.SelectedDeviceNotDetected));
          Log.Error(defaultLogMessage);
        }
        

        // IsDeviceSelected and the not-detected flag also depend on _detectedDevices, which raises
        // no notices of its own.
        OnPropertyChanged(nameof(IsDeviceSelected));
        OnPropertyChanged(nameof(ShouldShowSelectedDeviceNotDetected));
      }

      private void BrowseProfileFile()
        {
          // Builds a dialog filter of the form "description|*.xml".
          var filter = Strings.ProfileFiles + $"|*.{ProfileFileExtension}";
          var result = _dialogService.OpenFile(ProfileFilePath, filter);
          // A cancelled dialog or a blank file name leaves the current path unchanged.
          if(result.Canceled || string.IsNullOrWhiteSpace(result.FileFullName))
            return;
          ProfileFilePath = result.FileFullName;
        }
        
  }
}
