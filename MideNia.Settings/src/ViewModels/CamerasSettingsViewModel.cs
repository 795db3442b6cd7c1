/*
 * Backs a settings page for cameras: which camera libraries are enabled, demo cameras that play
 * images from a folder, and how cameras synchronize through trigger pins. OnSelectedAsync loads
 * everything through the mediator and starts watching the library tick boxes.
 * OnSelectionChangingAsync stops watching them and writes one global settings DTO back. Choosing a
 * synchronization mode or preset runs MapPresetToPinConfiguration, which fills the pin properties.
 * The commands send single requests for refreshing connected cameras, choosing a master camera,
 * and adding or removing demo cameras.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Diagnostics;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;
using System.Windows.Input;
using Privenex.Application.Requests.Cameras.Commands;
using Privenex.Application.Requests.Cameras.Dtos;
using Privenex.Application.Requests.Cameras.Queries;
using Privenex.Application.Requests.Settings.Commands;
using Privenex.Application.Requests.Settings.Dtos;
using Privenex.Application.Requests.Settings.Queries;
using Privenex.Infrastructure;
using MideNia.Settings.Resources;
using Privenex.WpfUtils;
using Privenex.WpfUtils.Tasks;
using GalriNor.Common.Types;
using GalriNor.Types;
using GalriNor.Types.Wpf;
using MediatR;
using Prism.Commands;
using Sentinel.Licensing;
using Utils.Logger;
using Utils.Wpf.Ui.Dialogs;

namespace MideNia.Settings.ViewModels
{
    public class CamerasSettingsViewModel : ISettingsViewModel, INotifyPropertyChanged
    {
        /// <summary>
        /// Shared by every command wrapper and by DetectImageMask, which pass their task to
        /// WithLogger together with this logger.
        /// </summary>
        private static readonly ILogger Log = LogManager.GetLogger(typeof(CamerasSettingsViewModel));

        private readonly IDialogService _dialogService;
        private readonly IMediator      _mediator;
        private readonly IUiUpdateTimer _uiTimer;
        private readonly ILicenseManager _licenseManager;
        
        /// <summary>
        /// Kept outside the binding-field region because MapPresetToPinConfiguration reads
        /// _synchronizationMode directly and the mode setter reads _synchronizationPreset directly.
        /// </summary>
        private SynchronizationModeDto   _synchronizationMode;
        private SynchronizationPresetDto _synchronizationPreset;

        /// <summary>
        /// Reentrancy guard for OnSelectableCameraTypeViewModelPropertyChanged; it is true only
        /// while that handler runs.
        /// </summary>
        private bool _selectableCameraTypePropertyChanging;
        
        /// <summary>
        /// Every dependency is required, and a null argument throws ArgumentNullException before
        /// any command is built.
        /// </summary>
        public CamerasSettingsViewModel(IDialogService dialogService, IMediator mediator, IUiUpdateTimer uiTimer, ILicenseManager licenseManager)
        {
            _dialogService = dialogService ?? throw new ArgumentNullException(nameof(dialogService));
            _mediator      = mediator      ?? throw new ArgumentNullException(nameof(mediator));
            _uiTimer       = uiTimer       ?? throw new ArgumentNullException(nameof(uiTimer));
            _licenseManager = licenseManager ?? throw new ArgumentNullException(nameof(licenseManager));

            // The fixed list of file masks offered to the user; RefreshImageMaskAsync can only
            // choose a value from this list.
            ImageMaskItems = ImageBFactoryCv.ImageFileMasks;
            ExistingDemoCameras = new ObservableCollection<DemoCameraDto>();
            
            // DelegateCommand runs synchronous delegates, so each command starts its async method
            // and passes the returned task to WithLogger rather than awaiting it.
            ApplyCameraSelectionCommand = new DelegateCommand(() => ApplyCameraSelectionAsync().WithLogger(Log, dialogService));
            SelectMasterCameraCommand = new DelegateCommand(() => SelectMasterCameraAsync().WithLogger(Log, dialogService));
            BrowseImageFolderCommand = new DelegateCommand(() => BrowseImageFolderAsync().WithLogger(Log, dialogService));
            // Adding and deleting also pass a resource message for the failure case, unlike the
            // other three commands.
            AddDemoCameraCommand = new DelegateCommand(() => AddDemoCameraAsync().WithLogger(Log, dialogService, Strings.AddDemoCameraFailed));
            // The generic command receives the DemoCameraDto of the row as its command parameter.
            DeleteDemoCameraCommand = new DelegateCommand<DemoCameraDto>(dto => DeleteDemoCameraAsync(dto).WithLogger(Log, dialogService, Strings.DeleteDemoCameraFailed));
        }
        public string Name => Strings.Cameras;

        /// <summary>
        /// The page is offered under any license. License checks happen per camera type in
        /// OnSelectedAsync, which hides high-speed types when that feature is unavailable.
        /// </summary>
        public bool IsSupportedByLicense()
        {
            return true;
        }

        /// <summary>
        /// Compared ordinally, so a change of case counts as a change. AddDemoCameraAsync trims
        /// this value before validating it.
        /// </summary>
        public string CameraId
        {
            get => _cameraId;
            set
            {
                if (string.Equals(_cameraId, value, StringComparison.Ordinal))
                    return;
                _cameraId = value;
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// Starts as "*.bmp" (see _imageMask). The user sets it directly, or RefreshImageMaskAsync
        /// replaces it after a folder is detected.
        /// </summary>
        public string ImageMask
        {
            get => _imageMask;
            set
            {
                if (string.Equals(_imageMask, value, StringComparison.Ordinal))
                    return;
                _imageMask = value;
                OnPropertyChanged();
            }
        }

        public IReadOnlyCollection<string> ImageMaskItems { get; }
        
        public string ImageFolder
        {
            get => _imageFolder;
            set
            {
                if (string.Equals(_imageFolder, value, StringComparison.Ordinal))
                    return;
                _imageFolder = value;
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// Copied unchanged into the DemoCameraDto built by AddDemoCameraAsync.
        /// </summary>
        public CameraImagesPlayStyleDto PlayStyle
        {
            get => _playStyle;
            set
            {
                if (_playStyle == value) return;
                _playStyle = value;
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// Becomes CachedImageCount on the new demo camera: true gives -1 and false gives 0.
        /// </summary>
        public bool ImagesCached
        {
            get => _imagesCached;
            set
            {
                if (_imagesCached == value) return;
                _imagesCached = value;
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// Refilled from the mediator in OnSelectedAsync. Afterwards it changes only after an add
        /// or remove request has completed without throwing.
        /// </summary>
        public ObservableCollection<DemoCameraDto> ExistingDemoCameras { get; }

        public DemoCameraDto SelectedDemoCamera
        {
            get => _selectedDemoCamera;
            set
            {
                if (Equals(_selectedDemoCamera, value)) return;
                _selectedDemoCamera = value;
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// Dependent flags are announced before the mode itself. Presets other than Custom are
        /// remapped because several of them choose the output pin by mode. For example, with
        /// BaslerGpio, switching to MasterSecondary moves the output pin from 0 to 3.
        /// </summary>
        public SynchronizationModeDto SynchronizationMode
        {
            get => _synchronizationMode;
            set
            {
                if (_synchronizationMode == value) return;
                _synchronizationMode = value;
                OnPropertyChanged(nameof(CanSelectMasterCamera));
                OnPropertyChanged(nameof(UsesSyncOutputParameters));
                OnPropertyChanged();
                // Reads the field and not the property; the two return the same value.
                if (_synchronizationPreset != SynchronizationPresetDto.Custom)
                    MapPresetToPinConfiguration();
            }
        }

        /// <summary>
        /// This setter has no equality check, so every assignment raises notifications and runs
        /// MapPresetToPinConfiguration again. Assigning the current preset again therefore
        /// overwrites any pin values typed by hand.
        /// </summary>
        public SynchronizationPresetDto SynchronizationPreset
        {
            get => _synchronizationPreset;
            set
            {
                _synchronizationPreset = value;
                OnPropertyChanged(nameof(UsesSyncOutputParameters));
                OnPropertyChanged(nameof(UsesSyncInputParameters));
                OnPropertyChanged();
                MapPresetToPinConfiguration();
            }
        }

        /// <summary>
        /// True only in MasterSecondary mode. It is announced from the mode setter only, because
        /// the preset does not affect it.
        /// </summary>
        public bool CanSelectMasterCamera => SynchronizationMode == SynchronizationModeDto.MasterSecondary;

        /// <summary>
        /// Depends on both mode and preset, so both setters announce it. The output pins can be
        /// edited only when this camera is master and the preset is Custom.
        /// </summary>
        public bool UsesSyncOutputParameters =>
            SynchronizationMode == SynchronizationModeDto.MasterSecondary
            && SynchronizationPreset == SynchronizationPresetDto.Custom;

        /// <summary>
        /// Evaluated on every read. The view is told to re-read it when the list is replaced and
        /// after ApplyCameraSelectionAsync, not on each tick.
        /// </summary>
        public bool IsHighSpeedLibrarySelected => SelectedCameraTypes.Any(item => item.IsSelected && item.CameraType.IsHighSpeed());

        public int OutputPinPortNumber
        {
            get => _outputPinPortNumber;
            set
            {
                if (_outputPinPortNumber == value) return;
                _outputPinPortNumber = value;
                OnPropertyChanged();
            }
        }

        public bool InvertOutputSignal
        {
            get => _invertOutputSignal;
            set
            {
                if (_invertOutputSignal == value) return;
                _invertOutputSignal = value;
                OnPropertyChanged();
            }
        }
        
        public bool InvertOutputHighSpeedTrigger
        {
            get => _invertOutputHighSpeedTrigger;
            set
            {
                if (_invertOutputHighSpeedTrigger == value) return;
                _invertOutputHighSpeedTrigger = value;
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// The setter is private. Only SelectMasterCameraAsync, after an affirmative answer, and
        /// OnSelectedAsync, from stored settings, assign it.
        /// </summary>
        public string MasterCameraId
        {
            get => _masterCameraId;
            private set
            {
                if (string.Equals(_masterCameraId, value, StringComparison.Ordinal))
                    return;
                _masterCameraId = value;
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// Depends on the preset only, so only the preset setter announces it.
        /// </summary>
        public bool UsesSyncInputParameters => SynchronizationPreset == SynchronizationPresetDto.Custom;

        public int InputPinPortNumber
        {
            get => _inputPinPortNumber;
            set
            {
                if (_inputPinPortNumber == value) return;
                _inputPinPortNumber = value;
                OnPropertyChanged();
            }
        }

        public bool TriggerOnFallingEdge
        {
            get => _triggerOnFallingEdge;
            set
            {
                if (_triggerOnFallingEdge == value) return;
                _triggerOnFallingEdge = value;
                OnPropertyChanged();
            }
        }

        public bool InvertInputHighSpeedSignal
        {
            get => _invertInputHighSpeedSignal;
            set
            {
                if (_invertInputHighSpeedSignal == value) return;
                _invertInputHighSpeedSignal = value;
                OnPropertyChanged();
            }
        }

        public bool UseSwTriggerOnSecondaryCameras
        {
            get => _useSwTriggerOnSecondaryCameras;
            set
            {
                if (_useSwTriggerOnSecondaryCameras == value) return;
                _useSwTriggerOnSecondaryCameras = value;
                OnPropertyChanged();
            }
        }
        
        public ICommand ApplyCameraSelectionCommand { get; }
        public ICommand SelectMasterCameraCommand { get; }
        public ICommand BrowseImageFolderCommand { get; }
        public ICommand AddDemoCameraCommand { get; }
        public ICommand DeleteDemoCameraCommand { get; }

        
        /// <summary>
        /// Derived from ValidationErrors. An empty string, which string.Join yields for an empty
        /// list, means no errors.
        /// </summary>
        public bool DemoCameraParamsHaveErrors => !string.IsNullOrEmpty(ValidationErrors);
        
        /// <summary>
        /// Set to true by the tick-box handler and cleared at the start of
        /// ApplyCameraSelectionAsync.
        /// </summary>
        public bool SelectedCamerasChanged
        {
            get => _selectedCamerasChanged;
            private set
            {
                if (_selectedCamerasChanged == value)
                    return;
                _selectedCamerasChanged = value;
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// Announces DemoCameraParamsHaveErrors first, so bindings on the flag see the new text.
        /// </summary>
        public string ValidationErrors
        {
            get => _validationErrors;
            private set
            {
                if (string.Equals(_validationErrors, value, StringComparison.Ordinal))
                    return;
                _validationErrors = value;
                OnPropertyChanged(nameof(DemoCameraParamsHaveErrors));
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// Replaced only as a whole list, and compared by reference. Replacing it also announces
        /// the two values computed from it.
        /// </summary>
        public IEnumerable<SelectableCameraTypeViewModel> SelectedCameraTypes
        {
            get => _selectedCameraTypes;
            private set
            {
                if (Equals(_selectedCameraTypes, value)) return;
                _selectedCameraTypes = value;
                OnPropertyChanged(nameof(IsHighSpeedLibrarySelected));
                OnPropertyChanged(nameof(SelectedCameraTypesDto));
                OnPropertyChanged();
            }
        }

        public bool LoadDefaultUserSet
        {
            get => _loadDefaultUserSet;
            set
            {
                if (_loadDefaultUserSet == value) return;
                _loadDefaultUserSet = value;
                OnPropertyChanged();
            }
        }
        
        /// <summary>
        /// Combines the ticked types into one flags value. For example, ticked items whose flags
        /// are 1 and 4 yield 5, and no ticked items yield the empty value 0.
        /// </summary>
        private CameraTypesDto SelectedCameraTypesDto
        {
            get
            {
                var selectedCameraTypesDto = (CameraTypesDto)0;
                foreach (var item in SelectedCameraTypes)
                {
                    if (!item.IsSelected)
                        continue;
                    selectedCameraTypesDto |= item.CameraType;
                }

                return selectedCameraTypesDto;
            }
        }
        
        /// <summary>
        /// Hands the selected demo camera's folder path to Process.Start, which expects
        /// SelectedDemoCamera to be set.
        /// </summary>
        public void OpenSelectedDemoCameraImageFolder()
        {
            Process.Start(SelectedDemoCamera.ImageFolder);
        }

        /// <summary>
        /// Fire-and-forget: the detection task is passed to WithLogger and the method returns
        /// before detection finishes.
        /// </summary>
        public void DetectImageMask()
        {
            RefreshImageMaskAsync().WithLogger(Log, _dialogService);
        }

        /// <summary>
        /// Derives pin numbers and polarity from the preset. For several presets the output pin
        /// depends on the mode: with FlirOptoCoupled, MasterSecondary gives output pin 4 and any other mode gives 0.
        /// Custom resets every pin to 0/false, so choosing Custom in the UI discards the previous
        /// values. Only the high-speed presets also set the high-speed and software-trigger
        /// flags; the other presets leave them unchanged. An enum value without a case throws.
        /// </summary>
        private void MapPresetToPinConfiguration()
        {
            // Each assignment goes through a property setter, so every changed pin raises
            // PropertyChanged. Mode-dependent cases read the _synchronizationMode field.
            switch (SynchronizationPreset)
            {
                case SynchronizationPresetDto.FlirOptoCoupled:
                    OutputPinPortNumber = _synchronizationMode == SynchronizationModeDto.MasterSecondary ? 4 : 0;
                    InvertOutputSignal = false;
                    InputPinPortNumber = 1;
                    TriggerOnFallingEdge = false;
                    break;
                case SynchronizationPresetDto.FlirGpio:
                    OutputPinPortNumber = 3;
                    InvertOutputSignal = true;
                    InputPinPortNumber = 3;
                    TriggerOnFallingEdge = true;
                    break;
                case SynchronizationPresetDto.FlirBflyOptoCoupled:
                    OutputPinPortNumber = 4;
                    InvertOutputSignal = false;
                    InputPinPortNumber = 2;
                    TriggerOnFallingEdge = false;
                    break;
                case SynchronizationPresetDto.BaslerOptoCoupled:
                    OutputPinPortNumber = _synchronizationMode == SynchronizationModeDto.MasterSecondary ? 4 : 0;
                    InvertOutputSignal = false;
                    InputPinPortNumber = 2;
                    TriggerOnFallingEdge = false;
                    break;
                case SynchronizationPresetDto.BaslerGpio:
                    OutputPinPortNumber = _synchronizationMode == SynchronizationModeDto.MasterSecondary ? 3 : 0;
                    InvertOutputSignal = false;
                    InputPinPortNumber = 3;
                    TriggerOnFallingEdge = false;
                    break;
                case SynchronizationPresetDto.Basler2:
                    OutputPinPortNumber = _synchronizationMode == SynchronizationModeDto.MasterSecondary ? 4 : 0;
                    InvertOutputSignal = false;
                    // Basler2 is the one preset whose input pin also depends on mode: 4 when this
                    // camera is master in MasterSecondary, and 2 otherwise.
                    InputPinPortNumber = _synchronizationMode == SynchronizationModeDto.MasterSecondary ? 4 : 2;
                    TriggerOnFallingEdge = false;
                    break;
                case SynchronizationPresetDto.DahengOptoCoupled:
                    OutputPinPortNumber = 8;
                    InvertOutputSignal = false;
                    InputPinPortNumber = 1;
                    TriggerOnFallingEdge = false;
                    break;
                case SynchronizationPresetDto.DahengGpio:
                    OutputPinPortNumber = 5;
                    InvertOutputSignal = true;
                    InputPinPortNumber = 5;
                    TriggerOnFallingEdge = false;
                    break;
                case SynchronizationPresetDto.IdsPeakOptoCoupled:
                    OutputPinPortNumber = 2;
                    InvertOutputSignal = false;
                    InputPinPortNumber = 4;
                    TriggerOnFallingEdge = false;
                    break;
                case SynchronizationPresetDto.Custom:
                    OutputPinPortNumber = 0;
                    InvertOutputSignal = false;
                    InputPinPortNumber = 0;
                    TriggerOnFallingEdge = false;
                    
                    break;
                case SynchronizationPresetDto.PelvevoHighSpeed:
                    // Set Master pins
                    OutputPinPortNumber = 0;
                    InvertOutputSignal = true;
                    InvertOutputHighSpeedTrigger = true;
                    // Set Receiver pins
                    InputPinPortNumber = 0;
                    TriggerOnFallingEdge = true;
                    InvertInputHighSpeedSignal = true;
                    UseSwTriggerOnSecondaryCameras = false;
                    break;
                case SynchronizationPresetDto.PhantomHighSpeed:
                    // Set Master pins
                    OutputPinPortNumber = 4;
                    InvertOutputSignal = false;
                    InvertOutputHighSpeedTrigger = false;
                    // Set Receiver pins
                    InputPinPortNumber = 4;
                    TriggerOnFallingEdge = false;
                    InvertInputHighSpeedSignal = false;
                    UseSwTriggerOnSecondaryCameras = true;
                    break;
                case SynchronizationPresetDto.PhotronHighSpeed:
                    // Set Master pins
                    OutputPinPortNumber = 2;
                    InvertOutputSignal = false;
                    InvertOutputHighSpeedTrigger = false;
                    // Set Receiver pins
                    InputPinPortNumber = 1;
                    TriggerOnFallingEdge = false;
                    InvertInputHighSpeedSignal = false;
                    UseSwTriggerOnSecondaryCameras = false;
                    break;
                default:
                    // Carries no parameter name or message.
                    throw new ArgumentOutOfRangeException();
            }
        }
        
        /// <summary>
        /// Sends the ticked library types as one flags value and asks for the connected cameras to
        /// be refreshed for them.
        /// </summary>
        private async Task ApplyCameraSelectionAsync()
        {
            // Cleared before the request, so a box ticked while the refresh runs marks the
            // selection as changed again.
            SelectedCamerasChanged = false;
            
            // The progress dialog handle is disposed when the send completes or throws.
            using (_dialogService.ShowProgressDialog(Strings.RefreshingConnectedCameras))
            {
                await _mediator.Send(new RefreshConnectedCameras(SelectedCameraTypesDto));
            }

            // Raised by hand because ticking boxes does not announce the high-speed flag.
            OnPropertyChanged(nameof(IsHighSpeedLibrarySelected));
        }

        /// <summary>
        /// The dialog view model must open its cameras before the dialog is shown, and it closes
        /// them after either answer. MasterCameraId changes only on an affirmative result.
        /// </summary>
        private async Task SelectMasterCameraAsync()
        {
            var dialogVm = new SelectMasterCameraDialogViewModel(_mediator, _dialogService, _uiTimer);
            await dialogVm.InitCamerasAsync();

            var dialogSettings = new DialogSettings
            {
                OkButtonText = Strings.Select
            };
            
            var result = await _dialogService.ShowCustomDialog(dialogVm, dialogSettings);

            if (result.IsAffirmative())
            {
                MasterCameraId = dialogVm.SelectedCameraId;
            }

            await dialogVm.CloseCamerasAsync();
        }

        private async Task RefreshImageMaskAsync()
        {
            // The folder is captured before the await, so the result can be compared with
            // ImageFolder afterwards.
            var folder = ImageFolder;
            var imageMask = await _mediator.Send(new DetectImageMaskForDirectory(folder));
            // A detection for a folder that was replaced meanwhile is dropped.
            if (imageMask is null || folder != ImageFolder)
                return;

            // Single needs exactly one mask item ending with the detected mask and throws
            // otherwise. For example, a detected ".png" would match an item such as "*.png".
            ImageMask = ImageMaskItems.Single(item => item.EndsWith(imageMask.ImageMask));
        }

        /// <summary>
        /// OpenDirectory starts at the current folder. Cancelling or returning a blank path leaves
        /// the folder and mask unchanged; otherwise the mask is detected for the new folder.
        /// </summary>
        private async Task BrowseImageFolderAsync()
        {
            var result = _dialogService.OpenDirectory(ImageFolder);
            if (result.Canceled || string.IsNullOrWhiteSpace(result.DirectoryFullName))
                return;
            
            ImageFolder = result.DirectoryFullName;
            
            await RefreshImageMaskAsync();
        }

        private async Task AddDemoCameraAsync()
        {
            // Trimming first makes a whitespace-only ID empty, so the IsNullOrEmpty check rejects
            // it. The trimmed value is also written back to the field.
            CameraId = CameraId?.Trim();
            
            var validationErrors = new List<string>();

            if (string.IsNullOrEmpty(CameraId))
                validationErrors.Add("Camera ID is required.");
            if (string.IsNullOrWhiteSpace(ImageMask))
                validationErrors.Add("Image Mask is required.");
            if (string.IsNullOrWhiteSpace(ImageFolder))
                validationErrors.Add("Image Folder is required.");

            // All checks run before joining, so every problem is shown at once. A missing ID and a
            // missing folder give two lines joined by Environment.NewLine.
            ValidationErrors = string.Join(Environment.NewLine, validationErrors);
            if (DemoCameraParamsHaveErrors)
                return;
            
            var dto = new DemoCameraDto
            {
                UniqueCameraId = CameraId,
                ImageFolder = ImageFolder,
                ImageFileMask = ImageMask,
                PlayStyle = PlayStyle,
                CachedImageCount = ImagesCached ? -1 : 0
            };

            // The local list is updated only after the request completes. If the send throws, no
            // row is added.
            await _mediator.Send(new AddDemoCamera(dto));
            
            ExistingDemoCameras.Add(dto);
        }
        
        private async Task DeleteDemoCameraAsync(DemoCameraDto demoCameraDto)
        {
            // The question shows the camera ID below the prompt, separated by a blank line. A
            // negative answer returns without sending anything.
            var result = await _dialogService.ShowQuestion(Strings.DeleteDemoCamera, Strings.DeleteDemoCameraQuestion + "\n\n" + demoCameraDto.UniqueCameraId);
            if (result.IsNegative())
                return;

            await _mediator.Send(new RemoveDemoCamera(demoCameraDto.UniqueCameraId));
            
            // Removal uses the DTO's equality, which is the same check the SelectedDemoCamera
            // setter makes.
            ExistingDemoCameras.Remove(demoCameraDto);
        }

        /// <summary>
        /// Called when the page opens. It builds the tick-box list, loads demo cameras, and then
        /// applies stored settings in a fixed order. The order matters because assigning the preset
        /// remaps pins, so stored values must be written afterwards to survive.
        /// </summary>
        public async Task OnSelectedAsync()
        {
            var cameraTypes = new List<SelectableCameraTypeViewModel>();
            
            foreach (var cameraType in (CameraTypesDto[])Enum.GetValues(typeof(CameraTypesDto)))
            {
                // Read on each loop pass. High-speed types are skipped entirely when the license
                // lacks the feature, so they are never offered or saved.
                var isHighSpeedLicensed = _licenseManager.IsFeatureAvailable(Feature.HighSpeedCameras);
                if (cameraType.IsHighSpeed() && !isHighSpeedLicensed)
                    continue;
                
                cameraTypes.Add(new SelectableCameraTypeViewModel(cameraType.ToString(), cameraType));
            }

            SelectedCameraTypes = cameraTypes;

            var demoCameras = await _mediator.Send(new GetAllDemoCameras());
            
            ExistingDemoCameras.Clear();
            foreach (var demoCamera in demoCameras) ExistingDemoCameras.Add(demoCamera);
            
            var settings = await _mediator.Send(new GetGlobalCameraSettings());
            foreach (var selectableCameraType in SelectedCameraTypes)
            {
                // Ticks are set before the handlers are attached in the final loop, so loading
                // them does not mark the selection as changed.
                selectableCameraType.IsSelected = settings.CameraTypes.HasFlag(selectableCameraType.CameraType);
            }

            LoadDefaultUserSet = settings.LoadDefaultUserSet;
            // The mode is assigned before the preset. The mode setter may remap using the preset
            // still held from before; the preset assignment then maps again with the loaded mode.
            SynchronizationMode = settings.SynchronizationMode;
            SynchronizationPreset = settings.SynchronizationPreset;
            
            // The Custom preset assignment has just reset the pins to 0 and false, so the stored
            // pin values are restored here.
            if (SynchronizationPreset == SynchronizationPresetDto.Custom)
            {
                OutputPinPortNumber = settings.OutputPinPortNumber;
                InvertOutputSignal = settings.InvertOutputSignal;
                InputPinPortNumber = settings.InputPinPortNumber;
                TriggerOnFallingEdge = settings.TriggerOnFallingEdge;
            }

            // These are assigned after the mapping, so stored values override the ones a
            // high-speed preset has just written.
            InvertOutputHighSpeedTrigger = settings.InvertOutputHighSpeedTrigger;
            InvertInputHighSpeedSignal = settings.InvertInputHighSpeedSignal;
            UseSwTriggerOnSecondaryCameras = settings.UseSwTriggerOnSecondaryCameras;
            MasterCameraId = settings.MasterCameraId;

            // Subscribing last means only ticks made by the user set SelectedCamerasChanged. Each
            // handler added here is removed in OnSelectionChangingAsync.
            foreach (var selectableCameraType in SelectedCameraTypes)
            {
                selectableCameraType.PropertyChanged += OnSelectableCameraTypeViewModelPropertyChanged;
            }
        }

        /// <summary>
        /// Called when leaving the page. It detaches the handlers added by OnSelectedAsync, then
        /// saves every synchronization and library value in a single request.
        /// </summary>
        public async Task OnSelectionChangingAsync()
        {
            foreach (var selectableCameraType in SelectedCameraTypes)
            {
                selectableCameraType.PropertyChanged -= OnSelectableCameraTypeViewModelPropertyChanged;
            }
            
            var dto = new GlobalCameraSettingsDto
            {
                CameraTypes = SelectedCameraTypesDto,
                LoadDefaultUserSet = LoadDefaultUserSet,
                SynchronizationMode = SynchronizationMode,
                SynchronizationPreset = SynchronizationPreset,
                OutputPinPortNumber = OutputPinPortNumber,
                InvertOutputSignal = InvertOutputSignal,
                InvertOutputHighSpeedTrigger = InvertOutputHighSpeedTrigger,
                MasterCameraId = MasterCameraId,
                InputPinPortNumber = InputPinPortNumber,
                TriggerOnFallingEdge = TriggerOnFallingEdge,
                InvertInputHighSpeedSignal = InvertInputHighSpeedSignal,
                UseSwTriggerOnSecondaryCameras = UseSwTriggerOnSecondaryCameras
            };
            
            // The saved pins are the current property values, including those a preset has filled
            // in.
            await _mediator.Send(new SetGlobalCameraSettings(dto));
        }

        /// <summary>
        /// Marks the camera selection as changed. The reentrancy flag keeps a change raised from
        /// inside this handler from running it again.
        /// </summary>
        private void OnSelectableCameraTypeViewModelPropertyChanged(object sender, PropertyChangedEventArgs args)
        {
            // A nested call made while the flag is set returns at once.
            if(_selectableCameraTypePropertyChanging)
                return;
            // Set before any property change, because setting SelectedCamerasChanged can raise
            // further events.
            _selectableCameraTypePropertyChanging = true;
            // Only IsSelected changes mark the selection as dirty.
            if (args.PropertyName == nameof(SelectableCameraTypeViewModel.IsSelected))
            {
                SelectedCamerasChanged = true;
            }

            // Reset on every path, so the next tick is handled again.
            _selectableCameraTypePropertyChanging = false;
        }


        #region Binding properties
        
        private bool _selectedCamerasChanged;
        private string _validationErrors;

        /// <summary>
        /// Starts as an empty list, so SelectedCameraTypesDto and IsHighSpeedLibrarySelected can be
        /// read before OnSelectedAsync has run.
        /// </summary>
        private IEnumerable<SelectableCameraTypeViewModel> _selectedCameraTypes = new List<SelectableCameraTypeViewModel>();
        private bool _loadDefaultUserSet;

        private string _cameraId;
        /// <summary>
        /// The initial mask until the user or detection replaces it.
        /// </summary>
        private string _imageMask = "*.bmp";
        private string _imageFolder;
        private CameraImagesPlayStyleDto _playStyle;
        private bool _imagesCached;
        private DemoCameraDto _selectedDemoCamera;
        private int _outputPinPortNumber;
        private bool _invertOutputSignal;
        private bool _invertOutputHighSpeedTrigger;
        private string _masterCameraId;
        private int _inputPinPortNumber;
        private bool _triggerOnFallingEdge;
        private bool _invertInputHighSpeedSignal;
        private bool _useSwTriggerOnSecondaryCameras;

        #endregion

        #region PropertyChanged

        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// CallerMemberName fills in the calling property's name. Setters that announce dependents
        /// pass those names explicitly.
        /// </summary>
        protected void OnPropertyChanged([CallerMemberName] string propertyName = null)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }

        #endregion
    }
}
