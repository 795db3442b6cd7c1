/*
 * Recalibration adjustment that takes its inputs from a camera-pose definition step view model
 * passed to Initialize. The canvas rotation, stereo estimates, computed calibrations,
 * correspondence options and detected extreme points are all read from that step. Initialize
 * requires that step's canvas to be set already, because its rotation is copied. Scale locking is
 * disabled: the property always reads false and ignores assignments. The starting caliper line
 * joins two triangulated extreme points.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Privenex.Application.Requests.Calibration.Services;
using Privenex.Application.Requests.Cameras.Services;
using Privenex.Application.Requests.Methods.Dtos;
using Privenex.Application.Requests.Methods.Factories;
using MideNia.Calibration.ViewModels.Markers;
using MideNia.Calibration.ViewModels.Steps;
using MideNia.Common.Canvas;
using GalriNor.Types;
using MediatR;
using Utils.Wpf.Ui.Dialogs;

using GalriNor.Types.Geometry;
using GalriNor.Types.Geometry.Lines;
using GalriNor.Types.Grid;
namespace MideNia.PostProcess.ViewModels.Steps;

public class RecalibFullCompositeAdjustmentVm : RecalibCompositeAdjustmentVmBase
{
    /// <summary>
    /// Set by Initialize and cleared by Cleanup. Every override that reads it throws while it is
    /// null.
    /// </summary>
    private ICalibCameraPoseDefinitionVm? _poseDefinition;

    public override bool IsScaleLocked { get => false; set { } } // since the can be set in the pose definition step

    public RecalibFullCompositeAdjustmentVm(IDialogService dialogService, IMediator mediator,
        ICaliper3dViewModelFactory caliper3dViewModelFactory, IDetachableCoordinateSystemViewModelFactory coordinateSystem3dViewModelFactory, IComputationOptionsFactory optionsFactory,
        IRecalibrationStereoCameraAccessorFactory stereoCameraAccessorFactory)
        : base(dialogService, mediator, caliper3dViewModelFactory, coordinateSystem3dViewModelFactory, optionsFactory, stereoCameraAccessorFactory)
    {
    }

    /// <summary>
    /// Copies the pose step's rotation only when Initialize has already stored the step. Otherwise
    /// Initialize copies it onto the canvas itself.
    /// </summary>
    public override void SetCanvas(IImageCanvasView imageCanvas)
    {
        base.SetCanvas(imageCanvas);
        if (_poseDefinition?.ImageCanvas is not null)
            imageCanvas.CanvasRotation = _poseDefinition.ImageCanvas.CanvasRotation;
    }

    public async Task Initialize(string calibrationName, string methodName, string recordName, int frameIndex, IReadOnlyList<Rectangle2I> aoIs, ICalibCameraPoseDefinitionVm poseDefinition)
    {
        _poseDefinition = poseDefinition ?? throw new ArgumentNullException(nameof(poseDefinition));
        // The pose step's canvas is the source of the rotation, so it must exist before this view
        // model is initialized.
        if (_poseDefinition.ImageCanvas is null)
            throw new InvalidOperationException("Logic error - SetCanvas() must be called first.");

        if (ImageCanvas is not null)
            ImageCanvas.CanvasRotation = _poseDefinition.ImageCanvas.CanvasRotation;

        await Initialize(calibrationName, methodName, recordName, frameIndex, aoIs).ConfigureAwait(true);
    }

    protected override IReadOnlyList<IStereoEstimates> GetInitialStereoEstimates()
    {
        if (_poseDefinition is null)
            throw new InvalidOperationException("Logic error - Initialize() must be called first.");

        return _poseDefinition.GetUsedStereoEstimates();
    }

    /// <summary>
    /// No request is sent here: the pose step's computed calibrations are returned as an already
    /// completed task.
    /// </summary>
    protected override Task<IReadOnlyList<IComputedCalibration3D>> GetAdjustedCalibrationsAsync()
    {
        if (_poseDefinition is null)
            throw new InvalidOperationException("Logic error - Initialize() must be called first.");

        var calibrations = _poseDefinition.ComputedCalibrations;
        return Task.FromResult(calibrations);
    }

    protected override CorrespondenceFinderOptionsDto GetInitialCorrespondenceFinderOptions()
    {
        if (_poseDefinition is null)
            throw new InvalidOperationException("Logic error - Initialize() must be called first.");

        // A fresh DTO is created from the pose step's options. Its MaxFinalEpipolarUndistPx is
        // then replaced by the value derived from that step.
        var options = _poseDefinition.CorrespondenceFinderOptions.CreateDto();
        options.MaxFinalEpipolarUndistPx = GetIdealMaxEpipolarErrorPxFromCameraPoseStep(_poseDefinition);
        return options;
    }

    protected override Line3D GetInitialCaliperLine(int pairIndex)
    {
        if (_poseDefinition is null)
            throw new InvalidOperationException("Logic error - Initialize() must be called first.");

        if (AdjustedCalibrations is null)
            throw new InvalidOperationException("Logic error - GetAdjustedCalibrationsAsync() must be called (and assigned) first.");

        // Each extreme point holds one pixel position per camera, Pt0Px and Pt1Px. Both points are
        // triangulated with the pair's AoIs, and the line runs between the two resulting world
        // positions.
        var stereoCal = AdjustedCalibrations[pairIndex];
        var (ePts0, ePts1) = _poseDefinition.GetDetectedExtremePoints(pairIndex);
        var (aoi0, aoi1) = GetImageAoIs(pairIndex);

        var p0World = stereoCal.TriangulateWorldPosition(ePts0.Pt0Px, ePts0.Pt1Px, aoi0, aoi1);
        var p1World = stereoCal.TriangulateWorldPosition(ePts1.Pt0Px, ePts1.Pt1Px, aoi0, aoi1);
        return new Line3D(p0World, p1World);
    }

    /// <summary>
    /// Dropping the pose step means that every override throws until Initialize is called again.
    /// </summary>
    public override void Cleanup()
    {
        base.Cleanup();
        _poseDefinition = null;
    }
}
