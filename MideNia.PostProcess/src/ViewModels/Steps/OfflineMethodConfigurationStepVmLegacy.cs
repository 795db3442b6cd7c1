/*
 * Runs a wizard step that configures an offline 2D method from image files instead of live
 * cameras. Each image the user picks is loaded through the mediator and turned into a folder-based
 * camera description. The applicable camera models for it are queried, and the image is added as a
 * selected preview with its own model selector. On first activation the step fetches the existing
 * method names, which name validation checks along with a model for each selected preview.
 * LoadCameraModelsAsync turns the selected previews into computed models, and Cleanup resets the
 * name and the cached name list.
 */
#region Using Directives

using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Input;
using Privenex.Application.Requests.Calibration.Dtos;
using Privenex.Application.Requests.Calibration.Queries;
using Privenex.Application.Requests.Calibration.Services;
using Privenex.Application.Requests.Cameras.Dtos;
using Privenex.Application.Requests.Cameras.Queries;
using Privenex.Application.Requests.Methods.Dtos;
using Privenex.Application.Requests.Methods.Queries;
using MideNia.Calibration.ViewModels;
using MideNia.Common.Camera.ViewModels;
using MideNia.Common.Wizard;
using GalriNor.Common.Types;
using GalriNor.Types;
using GalriNor.Types.Grid;
using GalriNor.Types.Wpf;
using MediatR;
using Prism.Commands;
using Utils.Logger;
using Utils.Wpf.Ui.Dialogs;
using Privenex.WpfUtils;
using Nito.AsyncEx;
using Privenex.WpfUtils.Tasks;
using MideNia.Calibration.ViewModels.Steps;

#endregion

namespace MideNia.PostProcess.ViewModels.Steps;

public class OfflineMethodConfigurationStepVmLegacy :
    Calib2dConfigurationVmBaseLegacy<SharedOfflineMethod2dWizardDataLegacy>,
    IOfflineMethodConfigurationStepVmLegacy
{
    /// <summary>
    /// Handed to every offline model selector created for a new preview.
    /// </summary>
    private readonly CameraModelWizardNavigator _cameraModelWizardNavigator;
    /// <summary>
    /// Set on the first activation and replaced by an empty list in Cleanup; GetNameValidationError
    /// reads it directly, so activation must come before validation.
    /// </summary>
    private IReadOnlyList<string> _existingMethodNames;
    /// <summary>
    /// Start folder for the next file dialog; stays null until a file has been picked.
    /// </summary>
    private string _lastOpenDirectory;

    public OfflineMethodConfigurationStepVmLegacy(
        IMediator mediator,
        IDialogService dialogService,
        CameraModelWizardNavigator cameraModelWizardNavigator,
        StepperWizardSharedDataLocator locator
    )
        : base(mediator, locator, dialogService)
    {
        _cameraModelWizardNavigator = cameraModelWizardNavigator;

        // Registers this step in the shared wizard data so other steps can reach its
        // configuration.
        SharedData.ConfigurationStep = this;

        // The async work is wrapped by WithLogger together with the log, the dialog service and a
        // failure message for that command.
        AddCameraCommand = new DelegateCommand(() => AddCameraAsync().WithLogger(Log, dialogService, PostProcess.Resources.Strings.LoadImageFailed));
        RemoveCameraCommand = new DelegateCommand<CameraPreviewViewModel>(o => RemoveCameraAsync(o).WithLogger(Log, dialogService, PostProcess.Resources.Strings.RemoveCameraFailed));
    }

    /// <summary>
    /// The value is stored in the base CalibrationName, so the two names are always equal; change
    /// notification is raised for MethodName as well.
    /// </summary>
    public string MethodName
    {
        get => CalibrationName;
        set
        {
            CalibrationName = value;
            OnPropertyChanged(nameof(MethodName));
        }
    }

    /// <summary>
    /// Offline images need no AOI reset and no camera synchronization.
    /// </summary>
    protected override bool IsResetAoiRequired => false;
    protected override RequiredSynchronizationStatus RequiredSynchronizationStatus => RequiredSynchronizationStatus.None;

    /// <summary>
    /// No live cameras are requested, so the list is always empty.
    /// </summary>
    protected override Task<IReadOnlyList<string>> GetAllRequestedCameraIds()
    {
        return Task.FromResult((IReadOnlyList<string>)new List<string>());
    }

    protected override bool ConfirmDiscard => false;
    public bool IsModificationOfExisting => false;
    public bool CalibrateCameraModel => false;
    public bool AnyCameraNeedsModelCalibration => false;

    public IReadOnlyList<CameraInfoDto> GetCamerasRequiringCameraModelCalibration()
    {
        return [];
    }

    public async Task<IReadOnlyList<IComputedCameraModel>> LoadCameraModelsAsync()
    {
        // Ids and models come from the same filter in the same order, so element i of each array
        // belongs to the same preview.
        var cameraIds = SortedCameraPreviews.Where(o => o.Selected).Select(o => o.Id).ToArray();

        // Throws if any selected preview has no model, the case that name validation reports
        // beforehand.
        var cameraModels = SortedCameraPreviews.Where(o => o.Selected).Select(o =>
            o.CameraModelSelector?.SelectedCameraModel ?? throw new InvalidOperationException("SelectedCameraModel is null.")).ToArray();

        // WhenAll waits for every model load and returns the results together.
        return await CalibrationUtils.LoadCameraModelsAsync(cameraModels, cameraIds, Mediator).WhenAll();
    }

    public ICommand AddCameraCommand { get; }
    public DelegateCommand<CameraPreviewViewModel> RemoveCameraCommand { get; }

    protected override async Task OnActivateAsync(bool initialize)
    {
        await base.OnActivateAsync(initialize);

        if (initialize)
        {
            // Fetched only on the initializing activation, not on later re-entries to the step.
            var existingMethodNames = await Mediator.Send(new GetAllExistingMethodNames(false));
            _existingMethodNames = existingMethodNames;
        }
    }

    private async Task AddCameraAsync()
    {
        // Builds a dialog filter of the form "label|mask1;mask2" from the supported image masks.
        var fileMask = $"{Common.Resources.Strings.ImageFiles}|{string.Join(";", ImageBFactoryCv.ImageFileMasks)}";
        var res = DialogService.OpenFile(_lastOpenDirectory, fileMask);
        // On cancel or an empty path, neither the directory nor the previews change.
        if (res.Canceled || res.FileInfo == null || string.IsNullOrWhiteSpace(res.FileFullName))
            return;

        _lastOpenDirectory = res.FileInfo.DirectoryName;
        await AddCameraPreviewAsync(res.FileInfo);
    }

    private async Task AddCameraPreviewAsync(FileInfo fileInfo)
    {
        if (fileInfo == null) throw new ArgumentNullException(nameof(fileInfo));

        // The loaded image is disposed when the block ends, after its bitmap has been created for
        // the preview.
        using (var image = await Mediator.Send(new LoadImageFromFile(fileInfo.FullName)))
        {
            var camInfo = CameraInfoDto.CreateFolderCameraInfo(fileInfo.FullName, image.Size);
            var descr = new CameraDescriptionDto(camInfo.CameraId, camInfo.ModelName) { MaxResolution = image.Size };
            var cameraModelsForAllCameras = await Mediator.Send(new GetApplicableCameraModels(new[] { descr }));
            // Exactly one descriptor is sent, so exactly one model list is expected back.
            if (cameraModelsForAllCameras.Length != 1)
                throw new InvalidOperationException("Logic error: camInfos.Count != cameraModelsForAllCameras.Length");

            var cameraModels = cameraModelsForAllCameras[0];

            var cameraModelSelector = new CameraModelOfflineSelectorViewModel(cameraModels.ToList(), SharedData, _cameraModelWizardNavigator, fileInfo.FullName);

            var camPreview = new CameraPreviewViewModel(fileInfo, image.ToWritableBitmap(), image.Size, cameraModelSelector)
            {
                Selected = true,
            };

            AddCameraPreview(camPreview);
        }

        // For example, two selected previews set the flag to true, and one sets it to false.
        IsMultipleCameraSetup = CameraPreviews.Count(o => o.Selected) > 1;
    }

    public void AddCameraPreview(FileInfo fileInfo)
    {
        if (fileInfo == null) throw new ArgumentNullException(nameof(fileInfo));
        // Not awaited: the caller returns at once, and failures are logged through WithLogger with
        // no message of their own.
        AddCameraPreviewAsync(fileInfo).WithLogger(Log, DialogService, null);
    }

    /// <summary>
    /// CalibrationName and MethodName read the same storage, so both fields get the same value.
    /// </summary>
    public Method2dConfigDto CreateDto()
    {
        return new Method2dConfigDto
        {
            CalibrationName = CalibrationName,
            MethodName = MethodName,
        };
    }

    private async Task RemoveCameraAsync(CameraPreviewViewModel camPreview)
    {
        if (camPreview == null) throw new ArgumentNullException(nameof(camPreview));

        // A negative answer leaves the preview in place.
        if ((await DialogService.ShowQuestion(PostProcess.Resources.Strings.RemoveCamera, PostProcess.Resources.Strings.RemoveCameraQuestion)).IsNegative())
            return;

        RemoveCameraPreview(camPreview);
        IsMultipleCameraSetup = CameraPreviews.Count(o => o.Selected) > 1;
    }

    /// <summary>
    /// The checks run in order, and the first failure wins. A blank name fails first, then a
    /// duplicate compared without case, so "Foo" matches "foo". A selected preview without a model
    /// fails last. Null means valid.
    /// </summary>
    protected override string GetNameValidationError(IList<string> existingCalibrationIds)
    {
        if (string.IsNullOrWhiteSpace(MethodName))
        {
            return PostProcess.Resources.Strings.MethodNameMissing;
        }
        if (_existingMethodNames.Contains(MethodName, StringComparer.OrdinalIgnoreCase))
        {
            return PostProcess.Resources.Strings.MethodNameAlreadyExists;
        }

        if (CameraPreviews.Any(o => o.Selected && (o.CameraModelSelector?.SelectedCameraModel == null)))
        {
            return MideNia.Calibration.Resources.Strings.CameraModelMustBeSpecified;
        }

        return null;
    }

    public override void Cleanup()
    {
        base.Cleanup();
        MethodName = null;
        // An empty list instead of null keeps later Contains calls working until the next
        // activation.
        _existingMethodNames = new List<string>();
    }

    /// <summary>
    /// Explicit interface implementation that forwards handlers to the base class event.
    /// </summary>
    event EventHandler IOfflineMethodConfigurationStepVmLegacy.CameraPreviewRemoved
    {
        add { base.CameraPreviewRemoved += value; }
        remove { base.CameraPreviewRemoved -= value; }
    }

    /// <summary>
    /// Explicit interface members that return the base class values unchanged.
    /// </summary>
    string ICalib2dConfigurationStepVmLegacy.CalibrationName => base.CalibrationName;
    CalibrationTypeLegacy ICalib2dConfigurationStepVmLegacy.SelectedCalibrationType => base.SelectedCalibrationType;
    string ICalib2dConfigurationStepVmLegacy.LengthUnit => base.LengthUnit;
    double ICalib2dConfigurationStepVmLegacy.OriginsDistance => base.OriginsDistance;

    IReadOnlyList<CameraInfoDto> ICalib2dConfigurationStepVmLegacy.SelectedCameraInfo => base.SelectedCameraInfo;
}
