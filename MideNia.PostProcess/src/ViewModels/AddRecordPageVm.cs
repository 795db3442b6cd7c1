/*
 * Drives a page that imports image folders into a method as a new record. Navigating in blocks API
 * commands, loads the method's record names with the first one preselected as reference, and
 * builds one camera sub-view-model per camera. It listens to each camera's resolution changes to
 * decide which AOI modes are offered. OK validates the input, sends an ImportRecord under a
 * progress dialog and, unless cancelled, opens the method for post-processing. Leaving the page
 * unsubscribes and clears the camera and AOI state, then allows API commands again.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Input;
using Privenex.Application.Requests.Calibration.Dtos;
using Privenex.Application.Requests.Common.Dtos;
using Privenex.Application.Requests.Methods.Commands;
using Privenex.Application.Requests.Methods.Dtos;
using Privenex.Application.Requests.Methods.Queries;
using Privenex.Application.Requests.PostProcessMeasurement.Commands;
using Privenex.Application.Requests.Settings.Queries;
using Privenex.Infrastructure;
using MideNia.Common.Services;
using MideNia.PostProcess.Resources;
using Privenex.WpfUtils;
using Privenex.WpfUtils.Tasks;
using GalriNor.Types.Geometry;
using MediatR;
using MoreLinq.Extensions;
using Prism.Commands;
using Prism.Regions;
using Utils.Common.Extensions;
using Utils.Logger;
using Utils.Wpf.Interfaces.Dialogs;
using Utils.Wpf.Ui.Dialogs;
using IDialogService = Utils.Wpf.Ui.Dialogs.IDialogService;

namespace MideNia.PostProcess.ViewModels
{
    public class AddRecordPageVm : IAddRecordPageVm, INavigationAware, INotifyPropertyChanged
    {
        private readonly IDialogService _dialogService;

        private readonly IApiCommandAvailabilityService _apiCommandAvailabilityService;

        private readonly IMediator _mediator;

        /// <summary>
        /// Set in OnNavigatedTo and null before that; Cancel, ConfirmPageAsync and
        /// RefreshCameraListAsync throw when it is still null.
        /// </summary>
        private string _methodId;
        
        private static readonly ILogger Log = LogManager.GetLogger(typeof(AddRecordPageVm));

        public event PropertyChangedEventHandler PropertyChanged;
        
        public AddRecordPageVm(IDialogService dialogService, IApiCommandAvailabilityService apiCommandAvailabilityService, IMediator mediator, IRegionManager regionManager)
        {
            _dialogService = dialogService ?? throw new ArgumentNullException(nameof(dialogService));
            _apiCommandAvailabilityService = apiCommandAvailabilityService;
            _mediator = mediator ?? throw new ArgumentNullException(nameof(mediator));
            CameraInfos = new ObservableCollection<AddRecordCameraInfoVm>();
            OkCommand = new DelegateCommand(() =>
            {
                // The command does not await the task; it hands it to WithLogger together with the
                // logger and the dialog service.
                ConfirmPageAsync().WithLogger(Log, _dialogService);
            });
            CancelCommand = new DelegateCommand(() =>
            {
                if (_methodId == null)
                {
                    throw new InvalidOperationException("Logic error - Method ID is missing.");
                }
                // Passes the stored method ID and 3D flag so the main page reopens the same method
                // in the same mode.
                var parameters = NavigationPropertyNames.CreateMethodParameters(_methodId, null, false, _is3D, false, false);
                regionManager.RequestNavigate("MainContent", MainContentNames.MethodMainPage, parameters);
            });
            // A null order from the view is ignored, and the current sort order stays.
            ChangeFileSortOrderCommand = new DelegateCommand<FileSortOrder?>(order =>
            {
                if (order != null)
                {
                    SetFileSortOrder(order.Value);
                }
            });
            // Each camera view model is created with this order, and SetFileSortOrder updates it
            // later.
            _fileSortOrder = FileSortOrder.DescendingByCreationTime;
        }
        
        public ObservableCollection<AddRecordCameraInfoVm> CameraInfos { get; }

        private AddRecordCameraInfoVm _firstCameraInfoVm;

        public AddRecordCameraInfoVm FirstCameraInfoVm
        {
            get => _firstCameraInfoVm;
            private set
            {
                if (Equals(_firstCameraInfoVm, value))
                {
                    return;
                }

                _firstCameraInfoVm = value;
                OnPropertyChanged(nameof(FirstCameraInfoVm));
            }
        }

        /// <summary>
        /// Starts as an empty array rather than null, so bindings have a list before OnNavigatedTo
        /// loads the records.
        /// </summary>
        private IReadOnlyList<string> _availableRecords = Array.Empty<string>();

        public IReadOnlyList<string> AvailableRecords
        {
            get => _availableRecords;
            private set
            {
                if (Equals(_availableRecords, value))
                {
                    return;
                }

                _availableRecords = value;
                OnPropertyChanged(nameof(AvailableRecords));
            }
        }

        private string _selectedReferenceRecord;

        public string SelectedReferenceRecord
        {
            get => _selectedReferenceRecord;
            set
            {
                if (string.Equals(_selectedReferenceRecord, value, StringComparison.Ordinal))
                {
                    return;
                }

                _selectedReferenceRecord = value;
                OnPropertyChanged(nameof(SelectedReferenceRecord));
            }
        }

        public ICommand OkCommand { get; }

        public ICommand CancelCommand { get; }

        /// <summary>
        /// Derived from _errorMessage: a null, empty or whitespace-only message means no error.
        /// </summary>
        public bool HasErrors => !string.IsNullOrWhiteSpace(_errorMessage);

        private string _errorMessage;

        public string ErrorMessage
        {
            get => _errorMessage;
            private set
            {
                if (string.Equals(_errorMessage, value, StringComparison.Ordinal))
                {
                    return;
                }

                _errorMessage = value;
                // HasErrors has no setter of its own, so its change is raised here whenever the
                // message changes.
                OnPropertyChanged(nameof(HasErrors));
                OnPropertyChanged(nameof(ErrorMessage));
            }
        }

        private bool _moveImages;

        public bool MoveImages
        {
            get => _moveImages;
            set
            {
                if (_moveImages == value)
                {
                    return;
                }

                _moveImages = value;
                OnPropertyChanged(nameof(MoveImages));
            }
        }

        private bool _is3D;

        /// <summary>
        /// Passed unchanged to ImportRecord when the page is confirmed.
        /// </summary>
        private double _recordingFps = 10;

        public double RecordingFps
        {
            get => _recordingFps;
            set
            {
                if (_recordingFps == value)
                {
                    return;
                }

                _recordingFps = value;
                OnPropertyChanged(nameof(RecordingFps));
            }
        }

        private FileSortOrder _fileSortOrder;

        /// <summary>
        /// Starts empty, so IsAoiModeSelectionEnabled is false until a camera reports its
        /// resolution.
        /// </summary>
        private IReadOnlyDictionary<RecordAoiMode, string> _availableAoiModes = new Dictionary<RecordAoiMode, string>();

        public IReadOnlyDictionary<RecordAoiMode, string> AvailableAoiModes
        {
            get => _availableAoiModes;
            private set
            {
                if (Equals(_availableAoiModes, value))
                {
                    return;
                }

                _availableAoiModes = value;
                // IsAoiModeSelectionEnabled is computed from this dictionary's count, so its
                // change is raised here too.
                OnPropertyChanged(nameof(IsAoiModeSelectionEnabled));
                OnPropertyChanged(nameof(AvailableAoiModes));
            }
        }

        private RecordAoiMode? _selectedAoiMode;

        public RecordAoiMode? SelectedAoiMode
        {
            get => _selectedAoiMode;
            set
            {
                if (Nullable.Equals(_selectedAoiMode, value))
                {
                    return;
                }

                _selectedAoiMode = value;
                // IsCustomAoiModeSelected depends on this value, so its change is raised alongside
                // it.
                OnPropertyChanged(nameof(IsCustomAoiModeSelected));
                OnPropertyChanged(nameof(SelectedAoiMode));
            }
        }

        /// <summary>
        /// With Default and Custom offered, the count is 2 and selection is enabled; with only
        /// None, it is 1 and selection is disabled.
        /// </summary>
        public bool IsAoiModeSelectionEnabled => AvailableAoiModes.Count > 1;

        public bool IsCustomAoiModeSelected => SelectedAoiMode == RecordAoiMode.Custom;

        public ICommand ChangeFileSortOrderCommand { get; }

        /// <summary>
        /// Prism calls this without awaiting it, so the page is shown before the record list is
        /// loaded. API commands are blocked first, and OnNavigatedFrom allows them again.
        /// </summary>
        public async void OnNavigatedTo(NavigationContext navigationContext)
        {
            _apiCommandAvailabilityService.BlockApiCommands();
            
            ErrorMessage = string.Empty;
            // Reads the method ID and the 3D flag from the navigation parameters; the other two
            // outputs are discarded.
            _methodId = navigationContext.GetMethodId(out _, out _, out var is3D);
            if (_methodId == null)
            {
                throw new InvalidOperationException("Logic error - Method ID is missing.");
            }

            _is3D = is3D;
            var fileInfo = await _mediator.Send(new GetOfflineMethodFileInfo(_methodId, is3D, false, false));
            AvailableRecords = fileInfo.Records.Select(r => r.Name).ToList();
            // A reference record is required for the import, so having no listed records is
            // treated as a logic error.
            if (!AvailableRecords.Any())
            {
                throw new InvalidOperationException("Logic error - the method only contains legacy records, if any.");
            }

            SelectedReferenceRecord = AvailableRecords.First();
            // Cameras load in the background; if that fails, the failure goes to WithLogger with
            // the GetCameraInfoFailed message.
            RefreshCameraListAsync().WithLogger(Log, _dialogService, Strings.GetCameraInfoFailed);
        }
        
        private async Task RefreshCameraListAsync()
        {
            if (_methodId == null)
            {
                throw new ArgumentNullException(nameof(_methodId));
            }

            // CameraInfos is not cleared here, so this relies on OnNavigatedFrom having emptied it
            // before the next navigation.
            var cameraInfos = await _mediator.Send(new GetMethodCameraInfo(_methodId, _is3D));
            foreach (var cameraInfo in cameraInfos)
            {
                var cameraInfoVm = new AddRecordCameraInfoVm(_dialogService, _mediator, cameraInfo, _fileSortOrder);
                // Subscribed so that resolution changes reported by any camera recompute the
                // offered AOI modes.
                cameraInfoVm.PropertyChanged += CameraInfoVmOnPropertyChanged;
                CameraInfos.Add(cameraInfoVm);
            }
            // Becomes null when the method has no cameras.
            FirstCameraInfoVm = CameraInfos.FirstOrDefault();
        }

        /// <summary>
        /// Returning true lets Prism reuse this instance for every navigation to the page, which is
        /// why state is reset in OnNavigatedFrom.
        /// </summary>
        public bool IsNavigationTarget(NavigationContext navigationContext) => true;
        
        public void OnNavigatedFrom(NavigationContext navigationContext)
        {
            // Handlers are removed before clearing so the discarded camera view models no longer
            // call back into this page.
            FirstCameraInfoVm = null;
            foreach (var cameraInfoVm in CameraInfos)
            {
                cameraInfoVm.PropertyChanged -= CameraInfoVmOnPropertyChanged;
            }

            CameraInfos.Clear();
            // Resets the AOI state so the next visit recomputes it from the new cameras'
            // resolution events.
            SelectedAoiMode = null;
            AvailableAoiModes = new Dictionary<RecordAoiMode, string>();

            ErrorMessage = string.Empty;
            _apiCommandAvailabilityService.AllowApiCommands();
        }

        /// <summary>
        /// Checks run in a fixed order; the first failure sets ErrorMessage and returns without
        /// importing. The message is cleared first so an earlier error does not remain.
        /// </summary>
        private async Task ConfirmPageAsync()
        {
            if (_methodId == null)
            {
                throw new InvalidOperationException("Logic error - Method ID is missing.");
            }

            ErrorMessage = string.Empty;
            if (SelectedReferenceRecord == null)
            {
                ErrorMessage = Strings.NoReferenceRecordSelected;
                return;
            }

            // Every camera must have found images in its folder.
            if (CameraInfos.Any(item => !item.ImageFound))
            {
                ErrorMessage = Strings.ImageFolderSpecified;
                return;
            }

            // The mode is set once a camera reports its resolution, so a missing selection here is
            // treated as a logic error, not a user error.
            if (SelectedAoiMode == null)
            {
                throw new InvalidOperationException("Logic error - AOI mode is not selected.");
            }
            
            if (CameraInfos.Any(item => item.IsAoiOutsideMaxResolution()))
            {
                ErrorMessage = Strings.AoiIsOutsideMaxResolution;
                return;
            }

            // Every camera needs an image mask before the masks are compared below.
            if (CameraInfos.Any(item => item.ImageMaskDto == null))
            {
                ErrorMessage = MideNia.Common.Resources.Strings.RetrieveImageMaskFailed;
                return;
            }

            // Each camera is compared with the first one; with three cameras, the pairs are 0-1
            // and 0-2. A mask mismatch is reported before a count mismatch, and a single camera
            // skips the loop.
            for (var i = 1; i < CameraInfos.Count; i++)
            {
                if (CameraInfos[0].ImageMaskDto?.ImageMask != CameraInfos[i].ImageMaskDto?.ImageMask)
                {
                    ErrorMessage = Strings.ImageExtensionsMismatch;
                    return;
                }

                if (CameraInfos[0].ImageMaskDto?.NumberOfOccurrences != CameraInfos[i].ImageMaskDto?.NumberOfOccurrences)
                {
                    ErrorMessage = Strings.ImageCountMismatch;
                    return;
                }
            }

            // Takes the root of the application data folder; on Windows, "C:\data\app" gives
            // "C:\", which matches the form of DriveInfo.Name.
            var appFolderRootPath = Path.GetPathRoot((await _mediator.Send(new GetApplicationDataFolder())));

            // Only the ready drive whose name equals that root is checked; if none matches, the
            // space check is skipped.
            foreach (var drive in DriveInfo.GetDrives())
            {
                if (!drive.IsReady || drive.Name != appFolderRootPath)
                {
                    continue;
                }

                // Sums the image sizes of all cameras whether they are moved or copied; 500 MB
                // free against 600 MB of images fails.
                var totalImageSizeMb = CameraInfos.Sum(item => item.TotalImageSizeMb);
                if (drive.AvailableFreeSpace.Convert(MemoryUnit.Byte, MemoryUnit.MegaByte) < totalImageSizeMb)
                {
                    ErrorMessage = Strings.NotEnoughSpace;
                    return;
                }

                break;
            }

            // The same source goes to the progress dialog for cancelling and its token goes to
            // both commands below.
            var cts = new CancellationTokenSource();
            var progressDialogTitle = MoveImages ? Strings.MovingInProgress : Strings.CopyingInProgress;
            using (var progress = _dialogService.ShowProgressDialog(progressDialogTitle, false, cts))
            {
                // The first camera's mask stands for all of them, because the loop above required
                // every mask to be equal.
                var imageMask = CameraInfos[0].ImageMaskDto.ImageMask;
                var imageFolderIds = CameraInfos.Select(item => item.ImageFolder).ToArray();
                // Start positions are listed in camera order, matching the folder IDs on the line
                // above.
                var aoiStartPositions = CameraInfos.Select(ci => new Point2I(ci.AoiLeft, ci.AoiTop)).ToArray();
                var importImageParameters = new ImportImageParameters(imageMask, imageFolderIds, MoveImages, _fileSortOrder, aoiStartPositions, SelectedAoiMode.Value);
                var command = new ImportRecord(_methodId, SelectedReferenceRecord, importImageParameters, progress, RecordingFps, _is3D);
                await _mediator.Send(command, cts.Token);
            }
            // Opening the method for post-processing is skipped when the user cancelled during the
            // import.
            if (!cts.IsCancellationRequested)
            {
                await _mediator.Send(new OpenMethodForPostProcessCommand(_methodId, null, _is3D), cts.Token);
            }
        }

        /// <summary>
        /// Stores the order for camera view models created later and pushes it to the ones already
        /// listed.
        /// </summary>
        private void SetFileSortOrder(FileSortOrder sortOrder)
        {
            _fileSortOrder = sortOrder;
            CameraInfos.ForEach(ci => ci.FileSortOrder = sortOrder);
        }

        /// <summary>
        /// Only ImageResolution changes matter here. If any camera reports a resolution mismatch,
        /// Default and Custom are offered; otherwise only None is offered.
        /// </summary>
        private void CameraInfoVmOnPropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            if (e.PropertyName != nameof(AddRecordCameraInfoVm.ImageResolution))
            {
                return;
            }

            var expectedAoiModes = CameraInfos.Any(item => item.ResolutionMismatchDetected)
                ? new List<RecordAoiMode>
                {
                    RecordAoiMode.Default,
                    RecordAoiMode.Custom
                }
                : new List<RecordAoiMode>
                {
                    RecordAoiMode.None
                };
            // The modes are replaced only when the expected keys differ, so a repeated event with
            // the same outcome keeps the user's choice. Otherwise, the first mode (Default or
            // None) is selected.
            if (!AvailableAoiModes.Keys.SequenceEqual(expectedAoiModes))
            {
                // Uses each mode's GetDescription text as its display label.
                AvailableAoiModes = expectedAoiModes.ToDictionary(o => o, o => o.GetDescription());
                SelectedAoiMode = AvailableAoiModes.First().Key;
            }
        }

        protected void OnPropertyChanged(string propertyName)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}
