/*
 * Recalibration adjustment whose initial correspondence options, stereo estimates and canvas
 * rotation are passed to Initialize and kept for the base class to query. The adjusted
 * calibrations come from method-local calibrations, with the calibration's stereo calibrations
 * used when that request returns null. Scale starts locked, and unlocking shows the caliper lines.
 * The rotation reaches the canvas in whichever of Initialize or SetCanvas runs second. Cleanup
 * restores locked scale and no rotation.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Privenex.Application.Requests.Calibration.Dtos;
using Privenex.Application.Requests.Calibration.Queries;
using Privenex.Application.Requests.Calibration.Services;
using Privenex.Application.Requests.Cameras.Services;
using Privenex.Application.Requests.Methods.Dtos;
using Privenex.Application.Requests.Methods.Factories;
using Privenex.Application.Requests.PostProcessMeasurement.Queries;
using MideNia.Calibration.ViewModels.Markers;
using GalriNor.Types;
using GalriNor.Types.Calibration.Stereo3D;
using MediatR;
using Utils.Wpf.Ui.Dialogs;

using GalriNor.Types.Geometry;
using GalriNor.Types.Geometry.Lines;
using GalriNor.Types.Grid;
namespace MideNia.PostProcess.ViewModels.Steps;

public class RecalibCsOnlyCompositeAdjustmentVm : RecalibCompositeAdjustmentVmBase
{
    /// <summary>
    /// These three values are set only by Initialize. The first two are served through the
    /// overrides, and the rotation is applied to the canvas.
    /// </summary>
    private CorrespondenceFinderOptionsDto? _initialCorrespondenceFinderOptions;
    private IReadOnlyList<IStereoEstimates>? _initialStereoEstimates;
    private ImageCanvasRotationDto _initialCameraRotation;

    /// <summary>
    /// Caliper lines are visible only while scale is unlocked, and the canvas is redrawn after each
    /// change. The Cast throws InvalidCastException if a line is not a Caliper3dViewModel.
    /// </summary>
    public override bool IsScaleLocked
    {
        get => _isScaleLocked;
        set
        {
            if ( _isScaleLocked == value )
                return;
            _isScaleLocked = value;
            OnPropertyChanged();

            foreach ( var caliperLine in CaliperLines.Cast<Caliper3dViewModel>() )
                caliperLine.IsVisible = !value; // hide the lines used for scaling and coordinate system rotation

            ImageCanvas?.RefreshCanvas();
        }
    }
    /// <summary>
    /// Starts locked. Because the setter acts only on a change, resetting to true in Cleanup hides
    /// the lines only if they had been unlocked.
    /// </summary>
    private bool _isScaleLocked = true;

    public RecalibCsOnlyCompositeAdjustmentVm(IDialogService dialogService, IMediator mediator,
        ICaliper3dViewModelFactory caliper3dViewModelFactory, IDetachableCoordinateSystemViewModelFactory coordinateSystem3dViewModelFactory, IComputationOptionsFactory optionsFactory,
        IRecalibrationStereoCameraAccessorFactory stereoCameraAccessorFactory)
        : base(dialogService, mediator, caliper3dViewModelFactory, coordinateSystem3dViewModelFactory, optionsFactory, stereoCameraAccessorFactory)
    {
    }

    /// <summary>
    /// The base runs first so that pending images reach the canvas. If Initialize has not run yet,
    /// the default rotation applies until Initialize sets it.
    /// </summary>
    public override void SetCanvas(MideNia.Common.Canvas.IImageCanvasView imageCanvas)
    {
        base.SetCanvas(imageCanvas);
        imageCanvas.CanvasRotation = _initialCameraRotation;
    }

    public async Task Initialize(string calibrationName, string methodName, string recordName, int frameIndex, IReadOnlyList<Rectangle2I> aoIs,
        CorrespondenceFinderOptionsDto correspondenceFinderOptions, IReadOnlyList<IStereoEstimates> stereoEstimates, ImageCanvasRotationDto cameraRotation)
    {
        // These values are stored before the base Initialize because it awaits InitializeAsync,
        // which may query the overrides that return them.
        _initialCorrespondenceFinderOptions = correspondenceFinderOptions;
        _initialStereoEstimates = stereoEstimates;
        _initialCameraRotation = cameraRotation;

        // If no canvas exists yet, SetCanvas applies the stored rotation later.
        if (ImageCanvas is not null)
            ImageCanvas.CanvasRotation = _initialCameraRotation;

        await Initialize(calibrationName, methodName, recordName, frameIndex, aoIs).ConfigureAwait(true);
    }

    protected override async Task<IReadOnlyList<IComputedCalibration3D>> GetAdjustedCalibrationsAsync()
    {
        if (CalibrationName is null || MethodName is null)
            throw new InvalidOperationException("Logic error - Initialize() must be called first.");

        // The method-local calibrations take priority, and the stereo calibrations for adjustment
        // are requested only when the first result is null.
        var stereoCalibrations = await Mediator.Send(new GetMethodLocalCalibrations3D(MethodName)).ConfigureAwait(true)
                                 ?? await Mediator.Send(new GetStereoCalibrationsForAdjustment(CalibrationName)).ConfigureAwait(true); // global stereo calibration
        return stereoCalibrations;
    }

    protected override CorrespondenceFinderOptionsDto GetInitialCorrespondenceFinderOptions()
    {
        if (_initialCorrespondenceFinderOptions is null)
            throw new InvalidOperationException("Logic error - Initialize() must be called first.");
        return _initialCorrespondenceFinderOptions;
    }

    /// <summary>
    /// Builds the starting caliper line from the pair's adjusted calibration and its two image
    /// AoIs.
    /// </summary>
    protected override Line3D GetInitialCaliperLine(int pairIndex)
    {
        if(AdjustedCalibrations is null)
            throw new InvalidOperationException("Logic error - InitializeAdjustedCalibrationsAsync() must be called (and assigned) first.");

        var (aoI0, aoI1) = GetImageAoIs(pairIndex);
        var stereoCal = AdjustedCalibrations[pairIndex];
        return stereoCal.GetArbitraryLine(aoI0, aoI1);
    }

    protected override IReadOnlyList<IStereoEstimates> GetInitialStereoEstimates()
    {
        // Returns the estimates stored by Initialize.
        return _initialStereoEstimates!;
    }

    /// <summary>
    /// The base reset clears names and pending images, and this override then restores the defaults
    /// it owns.
    /// </summary>
    public override void Cleanup()
    {
        base.Cleanup();
        IsScaleLocked = true;
        _initialCameraRotation = ImageCanvasRotationDto.None;
    }
}
