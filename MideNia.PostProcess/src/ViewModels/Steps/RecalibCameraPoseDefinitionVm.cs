/*
 * Re-calibrates stereo camera poses from a recorded frame rather than from live cameras.
 * Initialize stores the calibration, method and record names, frame index, areas of interest and
 * canvas rotation. It loads the existing 3D calibration info and global calibration defaults to
 * build the settings, runs the base initialization for the stereo pairs found there, then fetches
 * detection images. The protected overrides supply the base class with a stereo camera accessor
 * built from the stored record data, existing camera models from the repository, offline pose
 * calibration services, images and image areas of interest. Because the image canvas may arrive
 * after Initialize, the rotation and images are kept and applied in SetCanvas. Cleanup resets all
 * stored state.
 */
using Privenex.Application.Requests.Calibration.Commands;
using Privenex.Application.Requests.Calibration.Dtos;
using Privenex.Application.Requests.Calibration.Queries;
using Privenex.Application.Requests.Calibration.Services;
using Privenex.Application.Requests.Cameras.Services;
using Privenex.Application.Requests.Methods.Dtos;
using Privenex.Application.Requests.Methods.Factories;
using Privenex.Application.Requests.Settings.Dtos;
using Privenex.Application.Requests.Settings.Queries;
using MideNia.Calibration.ViewModels.Steps;
using MideNia.Common.Canvas;
using GalriNor.Types;
using GalriNor.Types.Calibration.Stereo3D;
using GalriNor.Types.Utilities;
using MediatR;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Utils.Wpf.Ui.Dialogs;

using GalriNor.Types.Geometry;
using GalriNor.Types.Geometry.Lines;
using GalriNor.Types.Grid;
namespace MideNia.PostProcess.ViewModels.Steps;

public class RecalibCameraPoseDefinitionVm : CalibCameraPoseDefinitionVmBase
{
    public RecalibCameraPoseDefinitionVm(IDialogService dialogService, IMediator mediator, IComputationOptionsFactory optionsFactory, 
        IRecalibrationStereoCameraAccessorFactory stereoCameraAccessorFactory)
        : base(dialogService, mediator, optionsFactory)
    {
        _stereoCameraAccessorFactory = stereoCameraAccessorFactory ?? throw new ArgumentNullException(nameof(stereoCameraAccessorFactory));
    }

    public override bool HasLiveCameras => false;

    public override void SetCanvas(IImageCanvasView imageCanvas)
    {
        base.SetCanvas(imageCanvas);

        // Initialize applies the same rotation when a canvas already exists, so the result does
        // not depend on whether SetCanvas or Initialize comes first.
        imageCanvas.CanvasRotation = _initialCameraRotation;

        // Images cached by InitializeShownImages while no canvas existed are shown once, then
        // disposed and cleared so a later SetCanvas does not reuse them.
        if(_detectionImagesTmp is not null) //Set the temporarily remembered images
        {
            ImageCanvas?.UpdateImages(_detectionImagesTmp
                .Select(img => img.Image)
                .ToArray());
            
            _detectionImagesTmp.Dispose();
            _detectionImagesTmp = null;
        }
    }

    public async Task Initialize(string calibrationName, string methodName, string recordName, int frameIndex,
        IReadOnlyList<Rectangle2I> aoIs, ImageCanvasRotationDto cameraRotation)
    {
        _calibrationName = calibrationName ?? throw new ArgumentNullException(nameof(calibrationName));
        _methodName = methodName ?? throw new ArgumentNullException(nameof(methodName));
        _recordName = recordName ?? throw new ArgumentNullException(nameof(recordName));
        // The frame index is stored unchecked and passed on to the accessor factory and the pose
        // calibration command.
        _frameIndex = frameIndex;
        _aoIs = aoIs ?? throw new ArgumentNullException(nameof(aoIs));
        _initialCameraRotation = cameraRotation;

        if(ImageCanvas is not null)
            ImageCanvas.CanvasRotation = _initialCameraRotation;

        var calibrationInfo = await Mediator.Send(new GetCameraCalibrationInfo3D(calibrationName, false, false)).ConfigureAwait(true);
        // The grid is required because it is the first argument of the settings built below.
        if(calibrationInfo.CalibrationGrid is null)
            throw new NotSupportedException("Logic error - 3D calibration infos are expected to have calibration grid info as a part of them.");

        //Fetch default calibration parameters from settings via a mediator
        var globalSettings = await Mediator.Send(new GetGlobalCalibrationSettings()).ConfigureAwait(true);
        // The camera distance stored with the calibration wins. Only when CameraOriginsDistance is
        // null does the global default CamerasDistance apply. Thickness and undistortion error
        // always come from the global defaults.
        var settings = new CalibrationSettingsDto(
            calibrationInfo.CalibrationGrid, 
            globalSettings.DefaultSettings.UseComplexDistortions,
            calibrationInfo.CameraOriginsDistance ?? globalSettings.DefaultSettings.CamerasDistance)
        {
            MaxUndistortionErrorPx = globalSettings.DefaultSettings.MaxUndistortionErrorPx,
            GridThickness = globalSettings.DefaultSettings.GridThickness
        };
        // Camera entries that are not StereoCameraInfoDto are dropped without error.
        var selectedCameras = calibrationInfo.Cameras
            .OfType<StereoCameraInfoDto>()
            .ToList();

        // InitializeShownImages throws when GetCameraImagesAsync yields null, which happens while
        // StereoCameraAccessor is unset, so it runs only after the base initialization.
        await Initialize(settings, selectedCameras).ConfigureAwait(true);
        await InitializeShownImages().ConfigureAwait(true);
    }

    private async Task InitializeShownImages()
    {
        // When other paired cameras are not shown, firstNotSecond is true and the first camera of
        // each pair supplies the images; otherwise the second does.
        using var images = await GetCameraImagesAsync(!AreOtherPairedCamerasShown).ConfigureAwait(true)
            ?? throw new InvalidOperationException("Logic error - the images for detection should be available.");

        if (ImageCanvas is not null)
            ImageCanvas.UpdateImages(images.Select(img => img.Image).ToArray());
        else //We'll wait until the image canvas is assigned. For now we just remember the images
        {
            // Retain is called before the using declaration disposes the list at method exit, so
            // the cached list stays usable until SetCanvas or Cleanup. Any previously cached list
            // is disposed before being replaced.
            images.Retain();
            _detectionImagesTmp?.Dispose();
            _detectionImagesTmp = images;
        }
    }

    protected override IStereoCameraAccessor CreateStereoCameraAccessor(
        IReadOnlyList<StereoCameraPair> pairs)
    {
        if(_methodName is null || _recordName is null || _aoIs is null)
            throw new InvalidOperationException("Logic error - Initialize() must be called first.");

        // The accessor reads the same recorded frame and areas of interest that Initialize stored,
        // for every given pair.
        return _stereoCameraAccessorFactory.Create(pairs, _aoIs, _methodName, _recordName, _frameIndex);
    }
    
    protected override async Task<IReadOnlyList<(IComputedCalibration cameraComputedCalibration0, IComputedCalibration cameraComputedCalibration1)>> 
        GetComputedCameraModelsAsync(IReadOnlyList<StereoCameraInfoDto> selectedCameras)
    {
        if(_calibrationName is null)
            throw new InvalidOperationException("Logic error - Initialize() must be called first.");
    
        // One tuple is produced per selected stereo pair, in the same order. Each tuple holds the
        // models of the pair's first and second camera, both read from the 3D calibration source.
        var cameraModels = new List<(IComputedCalibration cameraComputedCalibration0, IComputedCalibration cameraComputedCalibration1)>();

        for(var i = 0; i < selectedCameras.Count; i++)
        {
            var cameraInfo = selectedCameras[i];

            var cam0CameraModel = await Mediator.Send(new GetCameraModelFromRepository(_calibrationName, cameraInfo.FirstCameraInfo.CameraId,
                CameraModelSourceDto.Calibration3D)).ConfigureAwait(true);
            var cam1CameraModel = await Mediator.Send(new GetCameraModelFromRepository(_calibrationName, cameraInfo.SecondCameraInfo.CameraId,
                CameraModelSourceDto.Calibration3D)).ConfigureAwait(true);

            cameraModels.Add((cam0CameraModel, cam1CameraModel));
        }

        return cameraModels;
    }

    protected override async Task<ICameraPoseCalibrationService3D> CreatePoseCalibrationServiceAsync(
        int pairIndex, IComputedCalibration cameraModel0, IComputedCalibration cameraModel1)
    {
        if(AvailableCameraPairs is null || StereoCameraAccessor is null || _methodName is null || _recordName is null || LengthUnitName is null)
            throw new InvalidOperationException("Logic error - Initialize() must be called first.");

        // pairIndex selects from AvailableCameraPairs. The pair's camera ids are translated into
        // accessor indices, which the command receives together with the count of unique cameras
        // the accessor holds.
        var cameraIds = AvailableCameraPairs[pairIndex].GetCameraIds();
        var cameraIndices = StereoCameraAccessor.GetCameraIndices(cameraIds);

        var command = new CreateOfflineCameraPoseCalibrationService3D(
            cameraModel0, cameraModel1, LengthUnitName, _methodName, _recordName, StereoCameraAccessor.UniqueCameraIds.Count, _frameIndex, cameraIndices);

        return await Mediator.Send(command).ConfigureAwait(true);
    }

    protected override Task<RetainableList<CameraImageB>> GetCameraImagesAsync(bool firstNotSecond)
    {
        if(_methodName is null || _recordName is null)
            throw new InvalidOperationException("Logic error - Initialize() must be called first.");

        // A missing accessor yields null rather than an exception. InitializeShownImages turns
        // that null into an InvalidOperationException.
        if(StereoCameraAccessor is null)
            return Task.FromResult<RetainableList<CameraImageB>>(null);

        // Image and area-of-interest lookups exist only on the recalibration accessor type, so any
        // other accessor type is rejected.
        if(StereoCameraAccessor is not IRecalibrationStereoCameraAccessor accessor)
            throw new InvalidOperationException("Logic error - StereoCameraAccessor is of an unexpected type.");

        return Task.FromResult(accessor.GetImages(firstNotSecond));
    }

    protected override (Rectangle2I, Rectangle2I) GetImageAoIs(int pairIndex)
    {
        if(StereoCameraAccessor is null)
            throw new InvalidOperationException("Logic error - CreateStereoCameraAccessor() must be called (and assigned) first.");
        if(StereoCameraAccessor is not IRecalibrationStereoCameraAccessor accessor)
            throw new InvalidOperationException("Logic error - StereoCameraAccessor is of an unexpected type.");

        // Returns the first and second camera's area of interest for the pair at pairIndex.
        return accessor.GetImageAoIPair(pairIndex);
    }

    public override void Cleanup()
    {
        // After this reset every override that checks the stored names throws, so Initialize must
        // run again before the instance is reused.
        base.Cleanup();

        _detectionImagesTmp?.Dispose();
        _detectionImagesTmp = null;
            
        _calibrationName = null;
        _methodName = null;
        _recordName = null;
        _frameIndex = 0;
        _aoIs = null;
        // Assigning 0 sets the rotation back to the default value of ImageCanvasRotationDto.
        _initialCameraRotation = 0;
    }

    private readonly IRecalibrationStereoCameraAccessorFactory _stereoCameraAccessorFactory;
    private DisposableList<CameraImageB> _detectionImagesTmp;
    private string _calibrationName;
    private string _methodName;
    private string _recordName;
    private int _frameIndex;
    private IReadOnlyList<Rectangle2I> _aoIs;
    private ImageCanvasRotationDto _initialCameraRotation;
}
