/*
 * Edits the global tracking defaults. Selecting the page reads the license features, fetches the
 * global tracking settings through the mediator, and copies them into nested option objects and
 * scalar properties. Leaving the page rebuilds a GlobalTrackingSettingsDto from that state and
 * sends it back. The revert command resets only the method computation options and reloads them
 * from the stored settings. The setters skip assignment when the value is unchanged.
 */
using System;
using System.Threading.Tasks;
using Privenex.Application.Requests.Settings.Commands;
using Privenex.Application.Requests.Settings.Dtos;
using Privenex.Application.Requests.Settings.Queries;
using MideNia.Common.Options;
using MideNia.Common.Resources;
using Privenex.WpfUtils.Tasks;
using MediatR;
using Prism.Commands;
using PropertyChanged;
using Sentinel.Licensing;
using Utils.Logger;
using Utils.Wpf.Ui.Dialogs;

namespace MideNia.Settings.ViewModels;

[AddINotifyPropertyChangedInterface]
public class TrackingSettingsViewModel : ISettingsViewModel 
{
    private static readonly ILogger Log = LogManager.GetLogger(typeof(TrackingSettingsViewModel));
    private readonly IMediator _mediator;
    private readonly ILicenseManager _licenseManager;
    private PointComputationOptions _primaryComputationOptions;
    private PointComputationOptions _transComputationOptions;
    private int _threadCount;
    private double _defaultAveragingSeconds;
    private int _displayDecimalPlaces;
    private int _scaleDecimalPlaces;
    private DicAreaColorScaleTypeDto _dicAreaColorScaleType;
    private int _discreteColorScaleSteps;
    private bool _isDicAreaSupportedByLicense;
    private bool _is3dSupportedByLicense;
    private bool _isTransSupportedByLicense;
    /// <summary>
    /// Stays SpecimenAi until the first load replaces it with the stored default.
    /// </summary>
    private DetectionTypeDto _selectedDetectionType = DetectionTypeDto.SpecimenAi;

    public TrackingSettingsViewModel(IMediator mediator, ILicenseManager licenseManager, IDialogService dialogService)
    {
        if(mediator == null) throw new ArgumentNullException("mediator");
        if(licenseManager == null) throw new ArgumentNullException("licenseManager");
        _mediator = mediator;
        _licenseManager = licenseManager;
        // The dialog service is captured here so the revert command can ask for confirmation
        // later.
        var revertMethodOptionsCommand = new DelegateCommand(() => RevertMethodOptionsAsync(dialogService).WithLogger(Log, dialogService));
        MethodComputationOptions = new MethodComputationOptions(revertMethodOptionsCommand,
            Common.Resources.Strings.RevertChangesToFactoryDefaults);
        // Unlike the other nested option objects, the correspondence finder options receive the
        // dialog service and mediator themselves.
        CorrespondenceFinderOptions = new CorrespondenceFinderOptions(dialogService, mediator);
    }

    /// <summary>
    /// Replaced through CreateFromDto on every selection, while the method, detection and
    /// correspondence options are updated in place.
    /// </summary>
    public PointComputationOptions PrimaryComputationOptions
    {
        get
        {
            return _primaryComputationOptions;
        }
        private set
        {
            // Uses object.Equals, so two nulls count as equal and the assignment is skipped.
            if(Equals(_primaryComputationOptions, value))
                return;
            _primaryComputationOptions = value;
        }
    }

    public PointComputationOptions TransComputationOptions
    {
        get
        {
            return _transComputationOptions;
        }
        private set
        {
            if(Equals(_transComputationOptions, value))
                return;
            _transComputationOptions = value;
        }
    }

    public MethodComputationOptions MethodComputationOptions { get; }

    public CirclePairDetectionOptions CirclePairDetectionOptions { get; } = new CirclePairDetectionOptions();

    public SpecimenAiDetectionOptions SpecimenAiDetectionOptions { get; } = new SpecimenAiDetectionOptions();

    public CorrespondenceFinderOptions CorrespondenceFinderOptions { get; }

    /// <summary>
    /// IsCircleMarkerDetectionSelected and IsSpecimenShapeAiDetectionSelected are computed from
    /// this value.
    /// </summary>
    public DetectionTypeDto SelectedDetectionType
    {
        get
        {
            return _selectedDetectionType;
        }
        set
        {
            if(_selectedDetectionType == value)
                return;
            _selectedDetectionType = value;
        }
    }

    public int ThreadCount
    {
        get
        {
            return _threadCount;
        }
        set
        {
            if(_threadCount == value)
                return;
            _threadCount = value;
        }
    }

    public double DefaultAveragingSeconds
    {
        get
        {
            return _defaultAveragingSeconds;
        }
        set
        {
            if(_defaultAveragingSeconds == value)
                return;
            _defaultAveragingSeconds = value;
        }
    }

    public int DisplayDecimalPlaces
    {
        get
        {
            return _displayDecimalPlaces;
        }
        set
        {
            if(_displayDecimalPlaces == value)
                return;
            _displayDecimalPlaces = value;
        }
    }

    public int ScaleDecimalPlaces
    {
        get
        {
            return _scaleDecimalPlaces;
        }
        set
        {
            if(_scaleDecimalPlaces == value)
                return;
            _scaleDecimalPlaces = value;
        }
    }

    /// <summary>
    /// IsColorScaleDiscrete is computed from this value.
    /// </summary>
    public DicAreaColorScaleTypeDto DicAreaColorScaleType
    {
        get
        {
            return _dicAreaColorScaleType;
        }
        set
        {
            if(_dicAreaColorScaleType == value)
                return;
            _dicAreaColorScaleType = value;
        }
    }

    public int DiscreteColorScaleSteps
    {
        get
        {
            return _discreteColorScaleSteps;
        }
        set
        {
            if(_discreteColorScaleSteps == value)
                return;
            _discreteColorScaleSteps = value;
        }
    }

    /// <summary>
    /// The license flags have private setters and are refreshed from the license manager each time
    /// the page is selected.
    /// </summary>
    public bool IsDicAreaSupportedByLicense
    {
        get
        {
            return _isDicAreaSupportedByLicense;
        }
        private set
        {
            if(_isDicAreaSupportedByLicense == value)
                return;
            _isDicAreaSupportedByLicense = value;
        }
    }

    public bool IsColorScaleDiscrete
    {
        get { return DicAreaColorScaleType == DicAreaColorScaleTypeDto.Discrete; }
    }

    public string Name
    {
        get { return Resources.Strings.Tracking; }
    }

    /// <summary>
    /// The page is always listed; license checks only enable or disable parts of it through the
    /// feature flags.
    /// </summary>
    public bool IsSupportedByLicense()
    {
        return true;
    }

    public bool Is3dSupportedByLicense
    {
        get
        {
            return _is3dSupportedByLicense;
        }
        private set
        {
            if(_is3dSupportedByLicense == value)
                return;
            _is3dSupportedByLicense = value;
        }
    }

    public bool IsTransSupportedByLicense
    {
        get
        {
            return _isTransSupportedByLicense;
        }
        private set
        {
            if(_isTransSupportedByLicense == value)
                return;
            _isTransSupportedByLicense = value;
        }
    }

    public bool IsCircleMarkerDetectionSelected { get { return SelectedDetectionType == DetectionTypeDto.CircleMarker; } }

    public bool IsSpecimenShapeAiDetectionSelected { get { return SelectedDetectionType == DetectionTypeDto.SpecimenAi; } }

    public async Task OnSelectedAsync()
    {
        // License flags are read before loading so the Trans flag can be passed to the method
        // options once their values are set.
        Is3dSupportedByLicense = _licenseManager.IsFeatureAvailable(Feature.Dic3d);
        IsTransSupportedByLicense = _licenseManager.IsFeatureAvailable(Feature.Trans);
        // Either the DicArea feature or the DicArea3d feature is enough to enable DIC area
        // settings.
        IsDicAreaSupportedByLicense = _licenseManager.IsFeatureAvailable(Feature.DicArea) ||
                                      _licenseManager.IsFeatureAvailable(Feature.DicArea3d);
        // ConfigureAwait(true) resumes on the captured context, so the property updates below run
        // where the awaits began.
        var globalTrackingSettings = await _mediator.Send(new GetGlobalTrackingSettings()).ConfigureAwait(true);

        MethodComputationOptions.UpdateFromDto(globalTrackingSettings.DefaultMethodOptions);
        // Set after UpdateFromDto so this flag comes from the current license and not from the
        // stored settings.
        MethodComputationOptions.IsTransSupportedByLicense = IsTransSupportedByLicense;
        PrimaryComputationOptions =
            PointComputationOptions.CreateFromDto(globalTrackingSettings.DefaultPrimaryOptions, null, null);
        TransComputationOptions =
            PointComputationOptions.CreateFromDto(globalTrackingSettings.DefaultTransOptions, null, null);
        SelectedDetectionType = globalTrackingSettings.DefaultDetectionType;

        // These three properties are get-only, so the loaded values are copied into the existing
        // instances.
        CirclePairDetectionOptions.UpdateFromDto(globalTrackingSettings.DefaultCirclePairDetectionOptions);
        SpecimenAiDetectionOptions.UpdateFromDto(globalTrackingSettings.DefaultSpecimenAiDetectionOptions);
        CorrespondenceFinderOptions.UpdateFromDto(globalTrackingSettings.DefaultCorrespondenceFinderOptions);

        ThreadCount = globalTrackingSettings.ThreadCount;
        DefaultAveragingSeconds = globalTrackingSettings.DefaultAveragingSeconds;
        DisplayDecimalPlaces = globalTrackingSettings.DisplayDecimalPlaces;
        ScaleDecimalPlaces = globalTrackingSettings.ScaleDecimalPlaces;
        DicAreaColorScaleType = globalTrackingSettings.DicAreaColorScaleType;
        DiscreteColorScaleSteps = globalTrackingSettings.DiscreteColorScaleSteps;
    }

    /// <summary>
    /// Requires OnSelectedAsync to have run first, because PrimaryComputationOptions and
    /// TransComputationOptions are dereferenced here. Every value loaded on selection is written
    /// back, so saving without any edits sends the values that were loaded.
    /// </summary>
    public async Task OnSelectionChangingAsync()
    {
        var globalTrackingSettings = new GlobalTrackingSettingsDto
        {
            DefaultMethodOptions = MethodComputationOptions.CreateDto(),
            DefaultPrimaryOptions = PrimaryComputationOptions.CreateDto(),
            DefaultTransOptions = TransComputationOptions.CreateDto(),
            DefaultDetectionType = SelectedDetectionType,
            DefaultCirclePairDetectionOptions = CirclePairDetectionOptions.CreateDto(),
            DefaultSpecimenAiDetectionOptions = SpecimenAiDetectionOptions.CreateDto(),
            DefaultCorrespondenceFinderOptions = CorrespondenceFinderOptions.CreateDto(),
            ThreadCount = ThreadCount,
            DefaultAveragingSeconds = DefaultAveragingSeconds,
            DisplayDecimalPlaces = DisplayDecimalPlaces,
            ScaleDecimalPlaces = ScaleDecimalPlaces,
            DicAreaColorScaleType = DicAreaColorScaleType,
            DiscreteColorScaleSteps = DiscreteColorScaleSteps
        };

        await _mediator.Send(new SetGlobalTrackingSettings(globalTrackingSettings)).ConfigureAwait(true);
    }


    /// <summary>
    /// After confirmation, the method options are reset in storage and then read back. Only
    /// MethodComputationOptions is refreshed; other unsaved edits on the page remain as they are.
    /// </summary>
    private async Task RevertMethodOptionsAsync(IDialogService dialogService)
    {
        var result = await dialogService.ShowQuestion(Common.Resources.Strings.RevertChanges,
            Common.Resources.Strings.RevertChangesToFactoryDefaultsQuestion).ConfigureAwait(true);
        // A negative answer leaves both the stored options and the on-screen options untouched.
        if(result.IsNegative())
            return;
        await _mediator.Send(new ResetMethodComputationOptions()).ConfigureAwait(true);
        // The settings are fetched again after the reset so the reset defaults come from storage.
        var globalTrackingSettings = await _mediator.Send(new GetGlobalTrackingSettings()).ConfigureAwait(true);
        MethodComputationOptions.UpdateFromDto(globalTrackingSettings.DefaultMethodOptions);
    }
}
