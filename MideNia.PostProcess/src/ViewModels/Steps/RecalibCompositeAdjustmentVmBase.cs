/*
 * Base view model for adjusting a recalibration against one recorded frame instead of live
 * cameras. Initialize stores the calibration name, method name, record name, frame index and aoIs,
 * then awaits the base InitializeAsync and loads that frame's images. The overrides build the
 * stereo camera accessor, the offline coordinate mapper, the calibration settings and the image
 * list from these stored values, mostly through mediator requests. Most of them throw
 * InvalidOperationException when called before Initialize. Subclasses supply the initial stereo
 * estimates. Cleanup disposes any images still waiting for a canvas and clears the stored values.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Privenex.Application.Requests.Calibration.Dtos;
using Privenex.Application.Requests.Calibration.Queries;
using Privenex.Application.Requests.Calibration.Services;
using Privenex.Application.Requests.Cameras.Services;
using Privenex.Application.Requests.Common.Services;
using Privenex.Application.Requests.Methods.Dtos;
using Privenex.Application.Requests.Methods.Factories;
using Privenex.Application.Requests.PostProcessMeasurement.Queries;
using Privenex.Application.Requests.Settings.Dtos;
using Privenex.Application.Requests.Settings.Queries;
using MideNia.Calibration.ViewModels.Markers;
using MideNia.Calibration.ViewModels.Steps;
using GalriNor.Types;
using GalriNor.Types.Calibration.Stereo3D;
using GalriNor.Types.Utilities;
using MediatR;
using Utils.Wpf.Ui.Dialogs;

using GalriNor.Types.Geometry;
using GalriNor.Types.Geometry.Lines;
using GalriNor.Types.Grid;
namespace MideNia.PostProcess.ViewModels.Steps;

public abstract class RecalibCompositeAdjustmentVmBase : CalibCompositeAdjustmentVmBase
{
    /// <summary>
    /// Used only by CreateStereoCameraAccessor to build the accessor from the stored record values.
    /// </summary>
    private readonly IRecalibrationStereoCameraAccessorFactory _stereoCameraAccessorFactory;

    /// <summary>
    /// This class owns the list: it is disposed when it is handed to the canvas, when it is
    /// replaced by a newer list, or in Cleanup.
    /// </summary>
    private DisposableList<CameraImageB>? _detectionImagesTmp; // not null when SetCanvas() has not been called yet

    /// <summary>
    /// _recordName, _frameIndex and _aoIs are set together by Initialize and reset by Cleanup, and
    /// accessor and mapper creation refuse to run while they are unset.
    /// </summary>
    private string? _recordName;
    private int _frameIndex;
    private IReadOnlyList<Rectangle2I>? _aoIs;

    private string? _calibrationName;
    /// <summary>
    /// Not null after <see cref="Initialize"/> has been called.
    /// </summary>
    protected string? CalibrationName
    {
        get => _calibrationName;
        private set
        {
            // The ordinal comparison means that assigning the same name again raises no
            // PropertyChanged.
            if (string.Equals(_calibrationName, value, StringComparison.Ordinal))
                return;
            _calibrationName = value;
            OnPropertyChanged();
        }
    }

    private string? _methodName;
    /// <summary>
    /// Not null after <see cref="Initialize"/> has been called.
    /// </summary>
    protected string? MethodName
    {
        get => _methodName;
        private set
        {
            if (string.Equals(_methodName, value, StringComparison.Ordinal))
                return;
            _methodName = value;
            OnPropertyChanged();
        }
    }

    /// <summary>
    /// These estimates are passed into the offline coordinate-mapper request, and each subclass
    /// decides where they come from.
    /// </summary>
    protected abstract IReadOnlyList<IStereoEstimates> GetInitialStereoEstimates();

    protected RecalibCompositeAdjustmentVmBase(IDialogService dialogService, IMediator mediator,
        ICaliper3dViewModelFactory caliper3dViewModelFactory, IDetachableCoordinateSystemViewModelFactory coordinateSystem3dViewModelFactory, IComputationOptionsFactory optionsFactory,
        IRecalibrationStereoCameraAccessorFactory stereoCameraAccessorFactory)
        : base(dialogService, mediator, caliper3dViewModelFactory, coordinateSystem3dViewModelFactory, optionsFactory, null, null)
    {
        _stereoCameraAccessorFactory = stereoCameraAccessorFactory ?? throw new ArgumentNullException(nameof(stereoCameraAccessorFactory));
    }

    /// <summary>
    /// Calls the base first so that ImageCanvas is assigned. If Initialize already loaded images
    /// before any canvas existed, this pushes those pending images to the canvas and then disposes
    /// the pending list.
    /// </summary>
    public override void SetCanvas(MideNia.Common.Canvas.IImageCanvasView imageCanvas)
    {
        base.SetCanvas(imageCanvas);
        if (_detectionImagesTmp is null)
            return;

        if (ImageCanvas is null)
        {
            // sanity check
            throw new InvalidOperationException("Logic error - image canvas must be initialized.");
        }
        ImageCanvas.UpdateImages(_detectionImagesTmp.Select(img => img.Image).ToArray());
        _detectionImagesTmp.Dispose();
        _detectionImagesTmp = null;
    }

    /// <summary>
    /// The arguments are stored before InitializeAsync is awaited so that overrides which guard on
    /// them can run. The images are loaded last because GetCameraImagesAsync returns null until
    /// StereoCameraAccessor is assigned, and InitializeShownImages treats null as an error.
    /// </summary>
    protected async Task Initialize(string calibrationName, string methodName, string recordName, int frameIndex, IReadOnlyList<Rectangle2I> aoIs)
    {
        CalibrationName = calibrationName ?? throw new ArgumentNullException(nameof(calibrationName));
        MethodName = methodName ?? throw new ArgumentNullException(nameof(methodName));
        _recordName = recordName ?? throw new ArgumentNullException(nameof(recordName));
        // The frame index is not range-checked here and goes unchanged to the accessor factory and
        // the mapper request.
        _frameIndex = frameIndex;
        _aoIs = aoIs ?? throw new ArgumentNullException(nameof(aoIs));

        await InitializeAsync().ConfigureAwait(true);

        await InitializeShownImages().ConfigureAwait(true);
    }

    /// <summary>
    /// Loads the offline recorded images and shows them.
    /// </summary>
    private async Task InitializeShownImages()
    {
        // The using declaration disposes the list when the method ends. A null result, meaning no
        // accessor yet, becomes an InvalidOperationException.
        using var images = await GetCameraImagesAsync().ConfigureAwait(true) ?? throw new InvalidOperationException("Logic error - the images for detection should be available.");
        if (ImageCanvas is not null)
        {
            ImageCanvas.UpdateImages(images.Select(img => img.Image).ToArray());
        }
        else
        {
            // SetCanvas() has not been called yet
            images.Retain();
            _detectionImagesTmp?.Dispose();
            _detectionImagesTmp = images;
        }
    }

    protected override IStereoCameraAccessor CreateStereoCameraAccessor(IReadOnlyList<StereoCameraPair> pairs)
    {
        if (MethodName is null || _recordName is null || _aoIs is null)
            throw new InvalidOperationException("Logic error - Initialize() must be called first.");

        // The accessor combines the given pairs with every value stored by Initialize, so it can
        // only exist after that call.
        return _stereoCameraAccessorFactory.Create(pairs, _aoIs, MethodName, _recordName, _frameIndex);
    }

    protected override async Task<IDisplayCoordinatesMapperWithOptions3D> CreateCoordinatesMapperAsync(IReadOnlyList<StereoCameraPair> pairs, CorrespondenceFinderOptionsDto correspondenceFinderOptionsDto)
    {
        if (MethodName is null || _recordName is null || _aoIs is null)
            throw new InvalidOperationException("Logic error - Initialize() must be called first.");
        // The adjusted calibrations come from the base class and must already be assigned, because
        // the mapper is computed from them.
        if (AdjustedCalibrations is null)
            throw new InvalidOperationException("Logic error - GetAdjustedCalibrationsAsync() must be called (and assigned) first.");

        // The request combines the adjusted calibrations, the pairs, the options, the stored
        // record values and the subclass estimates.
        var initialStereoEstimates = GetInitialStereoEstimates();
        var mapper = await Mediator.Send(new GetCoordinatesMapper3dForComputedCalibrationsOffline(AdjustedCalibrations, pairs, correspondenceFinderOptionsDto,
            _aoIs, MethodName, _recordName, _frameIndex, initialStereoEstimates)).ConfigureAwait(true);
        return mapper;
    }

    public override async Task<IReadOnlyList<StereoCameraInfoDto>> GetSelectedPairInfoAsync()
    {
        if (CalibrationName is null)
            throw new InvalidOperationException("Logic error - Initialize() must be called first.");

        var calibrationFileInfo = await Mediator.Send(new GetCameraCalibrationInfo3D(CalibrationName, false, false)).ConfigureAwait(true);
        // Only the stereo camera entries of the calibration info are returned, so other camera
        // kinds are filtered out.
        return calibrationFileInfo.Cameras.OfType<StereoCameraInfoDto>().ToList();
    }

    protected override async Task<CalibrationSettingsDto> GetInitialCalibrationSettingsAsync()
    {
        if (CalibrationName is null)
            throw new InvalidOperationException("Logic error - Initialize() must be called first.");

        var calibrationInfo = await Mediator.Send(new GetCameraCalibrationInfo3D(CalibrationName, false, false)).ConfigureAwait(true);
        if (calibrationInfo.CalibrationGrid is null)
            throw new NotSupportedException("Logic error - 3D calibration infos are expected to have calibration grid info as a part of them.");

        var globalSettings = await Mediator.Send(new GetGlobalCalibrationSettings()).ConfigureAwait(true);
        // The camera distance comes from the calibration info when it is set. For example, a null
        // CameraOriginsDistance falls back to the global default CamerasDistance, and the other
        // defaults always come from the global settings.
        return new CalibrationSettingsDto(calibrationInfo.CalibrationGrid, globalSettings.DefaultSettings.UseComplexDistortions, calibrationInfo.CameraOriginsDistance ?? globalSettings.DefaultSettings.CamerasDistance)
        {
            MaxUndistortionErrorPx = globalSettings.DefaultSettings.MaxUndistortionErrorPx,
            GridThickness = globalSettings.DefaultSettings.GridThickness
        };
    }

    protected override Task<RetainableList<CameraImageB>?> GetCameraImagesAsync()
    {
        if (MethodName is null || _recordName is null)
            throw new InvalidOperationException("Logic error - Initialize() must be called first.");
        // Returning null here is not an error for the caller of this method, but
        // InitializeShownImages rejects it.
        if (StereoCameraAccessor is null) // method not scheduled yet
            return Task.FromResult<RetainableList<CameraImageB>?>(null);

        if (StereoCameraAccessor is not IRecalibrationStereoCameraAccessor accessor)
            throw new InvalidOperationException("Logic error - StereoCameraAccessor is of an unexpected type.");

        // The accessor receives the negation of AreOtherPairedCamerasShown as its argument.
        return Task.FromResult(accessor.GetImages(!AreOtherPairedCamerasShown));
    }

    /// <summary>
    /// Returns the two image AoI rectangles of one stereo pair. It needs the accessor to exist and
    /// to be a recalibration accessor.
    /// </summary>
    protected override (Rectangle2I, Rectangle2I) GetImageAoIs(int pairIndex)
    {
        if (StereoCameraAccessor is null)
            throw new InvalidOperationException("Logic error - CreateStereoCameraAccessor() must be called (and assigned) first.");

        if (StereoCameraAccessor is not IRecalibrationStereoCameraAccessor accessor)
            throw new InvalidOperationException("Logic error - StereoCameraAccessor is of an unexpected type.");

        return accessor.GetImageAoIPair(pairIndex);
    }

    /// <summary>
    /// Runs the base Cleanup first and then resets local state. Nulling the names raises
    /// PropertyChanged only if they had values.
    /// </summary>
    public override void Cleanup()
    {
        base.Cleanup();

        _detectionImagesTmp?.Dispose();
        _detectionImagesTmp = null;

        CalibrationName = null;
        MethodName = null;
        _recordName = null;
        _frameIndex = 0;
        _aoIs = null;
    }
}
