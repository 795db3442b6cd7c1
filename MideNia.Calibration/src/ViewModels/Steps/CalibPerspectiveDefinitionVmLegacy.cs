/*
 * Calibration step in which the user places one perspective quadrilateral per camera and enters
 * its physical width and height. With several cameras the user also enters each camera's origin
 * offset from camera 0. InitializeMarkers builds one rectangle and one size view model per area of
 * interest, plus one offset view model for every camera after the first, and subscribes to their
 * change events. Size and offset edits, and accepted rectangle commits, call RecomputeCalibration.
 * That method hands one SimplePerspectiveInfo per camera to the simple calibration service and
 * publishes working distances, pixel sizes and per-rectangle projection errors.
 * GetValidationErrors checks counts, points and sizes, calibrates once more and returns the first
 * problem as text. Cleanup detaches the handlers and resets all state.
 */
using Privenex.Application.Requests.Calibration.Commands;
using Privenex.Application.Requests.Calibration.Dtos;
using Privenex.Application.Requests.Calibration.Services;
using MideNia.Calibration.Resources;
using MideNia.Calibration.ViewModels.Markers;
using MideNia.Common.Camera.ViewModels;
using MideNia.Common.Devices;
using GalriNor.Types.Calibration;
using GalriNor.Types.Geometry;
using MediatR;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using System.Threading.Tasks;
using WpfCanvas.Overlays.Markers.ViewModels;

namespace MideNia.Calibration.ViewModels.Steps;

public class CalibPerspectiveDefinitionVmLegacy : CalibDefinitionVmBaseLegacy, ICalibPerspectiveDefinitionVmLegacy
{
    /// <summary>
    /// The three collections run in parallel by camera index, except that offsets hold one entry
    /// fewer: camera i uses offset i - 1.
    /// </summary>
    private readonly ObservableCollection<IPerspectiveRectangleViewModel> _perspectiveRectangles = new();
    private readonly ObservableCollection<PhysicalRectangleViewModel> _rectangleSizes = new();
    private readonly ObservableCollection<OriginOffsetViewModel> _rectangleOffsets = new();
    private string? _workingDistancesInfo;
    private string? _pixelSizesInfo;
    private bool _hasMultipleRectangles;
    private bool _hasOffsetSelection;

    public CalibPerspectiveDefinitionVmLegacy(
        IMediator mediator,
        ICameraControlViewModel cameraControlViewModel,
        IDeviceControlViewModel deviceControlViewModel) : base(mediator, cameraControlViewModel, deviceControlViewModel)
    {
        if (CameraControlViewModel != null)
        {
            // Only set when camera control is present, since the base may leave it null.
            CameraControlViewModel.IsIndependentShutterAvailable = true;
        }

        PerspectiveRectangles = new ReadOnlyObservableCollection<IPerspectiveRectangleViewModel>(_perspectiveRectangles);
        RectangleSizes = new ReadOnlyObservableCollection<PhysicalRectangleViewModel>(_rectangleSizes);
        RectangleOffsets = new ReadOnlyObservableCollection<OriginOffsetViewModel>(_rectangleOffsets);
    }

    /// <summary>
    /// Casts the base service to the simple variant created in CreateCalibrationServiceAsync; the
    /// null-forgiving operator suppresses only the compiler warning.
    /// </summary>
    private ISimpleCalibrationServiceLegacy SimpleCalibrationService => (ISimpleCalibrationServiceLegacy)CalibrationService!;

    public ReadOnlyObservableCollection<IPerspectiveRectangleViewModel> PerspectiveRectangles { get; }

    public ReadOnlyObservableCollection<PhysicalRectangleViewModel> RectangleSizes { get; }

    public ReadOnlyObservableCollection<OriginOffsetViewModel> RectangleOffsets { get; }

    public string? WorkingDistancesInfo
    {
        get => _workingDistancesInfo;
        private set
        {
            if (string.Equals(_workingDistancesInfo, value, StringComparison.Ordinal))
                return;

            _workingDistancesInfo = value;
            OnPropertyChanged();
        }
    }

    public string? PixelSizesInfo
    {
        get => _pixelSizesInfo;
        private set
        {
            if (string.Equals(_pixelSizesInfo, value, StringComparison.Ordinal))
                return;

            _pixelSizesInfo = value;
            OnPropertyChanged();
        }
    }

    public bool HasMultipleRectangles
    {
        get => _hasMultipleRectangles;
        private set
        {
            if (_hasMultipleRectangles == value)
                return;

            _hasMultipleRectangles = value;
            OnPropertyChanged();
        }
    }

    public bool HasOffsetSelection
    {
        get => _hasOffsetSelection;
        private set
        {
            if (_hasOffsetSelection == value)
                return;

            _hasOffsetSelection = value;
            OnPropertyChanged();
        }
    }

    public override bool ConfirmDiscard => false;

    public override string? GetValidationErrors()
    {
        if (CalibConfigurationStep == null)
            throw new InvalidOperationException("Configuration step is not assigned.");

        // For example, three cameras with offset selection need three rectangles, three sizes and
        // two offsets, or the count message is returned.
        if ((PerspectiveRectangles.Count != CameraCount) || (RectangleSizes.Count != CameraCount) ||
            ((HasOffsetSelection) && (RectangleOffsets.Count != (CameraCount - 1))))
            return Strings.InvalidComponentCount;

        var perspectiveInfos = new SimplePerspectiveInfo[CameraCount];
        double desOffsetX = 0, desOffsetY = 0;
        for (var i = 0; i < CameraCount; ++i)
        {
            // The cast assumes every rectangle was created by CreatePerspectiveRectangleVmForAoi.
            var quadVm = (PerspectiveRectangleViewModel)PerspectiveRectangles[i];
            var sizeVm = RectangleSizes[i];
            if ((quadVm.Pt0 == null) || (quadVm.PtX == null) || (quadVm.PtY == null) || (quadVm.PtXy == null))
                return string.Format(Strings.RectangleMustBeSpecified, i);

            // All four corners must lie in camera i's own image; i is formatted into the message.
            if ((quadVm.Pt0.Value.CameraIndex != i) || (quadVm.PtX.Value.CameraIndex != i) ||
                (quadVm.PtY.Value.CameraIndex != i) || (quadVm.PtXy.Value.CameraIndex != i))
                    return string.Format(Strings.RectangleMustBelongToCamera, i);

            if ((sizeVm.Width <= 0) || (sizeVm.Height <= 0))
                return string.Format(Strings.RectangleDimensionsMustBePositive, i);

            double desiredOffsetX, desiredOffsetY;
            // With offset selection, cameras after the first take the user's offset, and camera 0
            // takes the else branch with origin (0, 0). Without it, origins are accumulated: a
            // first rectangle of 10 x 5 sits at (0, 0) and moves the next origin to (1000, 500).
            if (HasOffsetSelection && i > 0)
            {
                desiredOffsetX = RectangleOffsets[i - 1].OffsetX;
                desiredOffsetY = RectangleOffsets[i - 1].OffsetY;
            }
            else
            {
                desiredOffsetX = desOffsetX;
                desiredOffsetY = desOffsetY;

                desOffsetX += sizeVm.Width * 100;
                desOffsetY += sizeVm.Height * 100;
            }

            var quadrilateral = new Quad2D
            {
                Pt0 = quadVm.Pt0.Value.PointPx,
                PtX = quadVm.PtX.Value.PointPx,
                PtY = quadVm.PtY.Value.PointPx,
                PtXy = quadVm.PtXy.Value.PointPx
            };

            perspectiveInfos[i] = new SimplePerspectiveInfo
            {
                RectanglePx = quadrilateral,
                WidthMm = sizeVm.Width,
                HeightMm = sizeVm.Height,
                WorldOrigin = new Point2D(desiredOffsetX, desiredOffsetY),
            };
        }

        // Calibrating here turns any service exception into the validation text instead of letting
        // it escape.
        try
        {
            SimpleCalibrationService.Calibrate(perspectiveInfos);
        }
        catch (Exception ex)
        {
            return ex.Message;
        }

        return null;
    }

    /// <summary>
    /// The rectangle's position in the collection is its camera index (-1 if absent). The commit is
    /// kept only if every corner passes IsCameraPointValid for that camera and the shape is convex
    /// and not self-intersecting. Otherwise the previously stored points are restored.
    /// </summary>
    public void CommitPerspectiveRectangle(IPerspectiveRectangleViewModel perspectiveRectangleVm)
    {
        if (perspectiveRectangleVm == null)
            throw new ArgumentNullException(nameof(perspectiveRectangleVm));

        var perspVm = (PerspectiveRectangleViewModel)perspectiveRectangleVm;
        var camera = _perspectiveRectangles.IndexOf(perspectiveRectangleVm);

        if ((IsCameraPointValid(perspVm.Pt0, camera)) &&
            (IsCameraPointValid(perspVm.PtX, camera)) &&
            (IsCameraPointValid(perspVm.PtY, camera)) &&
            (IsCameraPointValid(perspVm.PtXy, camera)) &&
            (perspVm.IsRectangleConvex()) &&
            (perspVm.IsNonSelfIntersecting()))
        {
            perspVm.StoreAllPoints();
            RecomputeCalibration();
        }
        else
        {
            perspVm.RestoreAllPoints();
        }
    }

    public override async Task InitializeAsync(ICalib2dConfigurationStepVmLegacy configurationStep,
        IReadOnlyList<IComputedCameraModel> cameraModels, string? originalCalibrationId)
    {
        // RecomputeCalibration indexes rectangles up to CameraCount and uses the service, so base
        // initialization must have supplied both first.
        await base.InitializeAsync(configurationStep, cameraModels, originalCalibrationId).ConfigureAwait(true);
        RecomputeCalibration();
        await RefreshOriginalCoordinateSystem().ConfigureAwait(true);
    }

    protected override void InitializeMarkers(IReadOnlyList<Size2I> aoiSizes)
    {
        _perspectiveRectangles.Clear();
        _rectangleSizes.Clear();
        _rectangleOffsets.Clear();

        // Offsets are only offered when there is more than one area of interest.
        HasMultipleRectangles = aoiSizes.Count > 1;
        HasOffsetSelection = HasMultipleRectangles;

        for (var cameraIndex = 0; cameraIndex < aoiSizes.Count; ++cameraIndex)
        {
            var aoiSize = aoiSizes[cameraIndex];
            int axisSize = GetCoordinateSystemAxisSize(aoiSize);
            OriginOffsetViewModel? originOffsetVm = null;
            // The default physical size is a square whose side equals the on-screen axis size,
            // labelled C plus the camera index.
            var sizeVm = new PhysicalRectangleViewModel($"C{cameraIndex}", axisSize, axisSize, LengthUnit);
            if (HasOffsetSelection && (cameraIndex > 0))
            {
                // Offset of this camera's origin from camera 0, starting at zero.
                originOffsetVm = new OriginOffsetViewModel($"C0 → C{cameraIndex}", 0);
                _rectangleOffsets.Add(originOffsetVm);
            }

            var perspectiveRectangleVm = CreatePerspectiveRectangleVmForAoi(sizeVm, originOffsetVm, aoiSize,
                axisSize, cameraIndex);
            perspectiveRectangleVm.PropertyChanged += PerspectiveRectangleOnPropertyChanged;
            sizeVm.PropertyChanged += SizeVmOnPropertyChanged;

            if (originOffsetVm != null)
            {
                originOffsetVm.PropertyChanged += OriginOffsetOnPropertyChanged;
            }

            _perspectiveRectangles.Add(perspectiveRectangleVm);
            _rectangleSizes.Add(sizeVm);
        }
    }

    protected override async Task<ICalibrationService> CreateCalibrationServiceAsync(
        IReadOnlyList<CameraInfoDto> cameraInfoDtos, CalibrationSettingsDto calibrationSettings,
        IReadOnlyList<IComputedCameraModel> computedCameraModels)
    {
        // Only the unit name is taken from the grid settings.
        var unitName = calibrationSettings.GridInfo.UnitName;

        var command = new CreateSimpleCalibrationServiceLegacy(cameraInfoDtos, computedCameraModels, unitName, 0m);
        return await Mediator.Send(command).ConfigureAwait(true);
    }

    private static PerspectiveRectangleViewModel CreatePerspectiveRectangleVmForAoi(
        PhysicalRectangleViewModel associatedPhysicalRectangleViewModel, OriginOffsetViewModel? associatedOriginOffset,
        Size2I imageSize, int axisSize, int cameraId)
    {
        // Starting square of side axisSize centred in the image. For a 1000 x 800 image and axis
        // size 200 it spans (400, 300) to (600, 500). The origin is bottom-left, X bottom-right, Y
        // top-left and XY top-right.
        var testRect = new Rectangle2D(imageSize.Width * 0.5 - axisSize * 0.5, imageSize.Height * 0.5 - axisSize * 0.5,
                            axisSize, axisSize);
        var pt0 = new CameraPointPx(cameraId, testRect.BottomLeft);
        var ptX = new CameraPointPx(cameraId, testRect.BottomRight);
        var ptY = new CameraPointPx(cameraId, testRect.TopLeft);
        var ptXy = new CameraPointPx(cameraId, testRect.TopRight);
        return new PerspectiveRectangleViewModel(associatedPhysicalRectangleViewModel, associatedOriginOffset,
            pt0, ptX, ptY, ptXy);
    }

    private void RecomputeCalibration()
    {
        if (LengthUnit == null )
            throw new InvalidOperationException("Length unit is not set.");

        var perspectiveInfos = new SimplePerspectiveInfo[CameraCount];
        for (var i = 0; i < CameraCount; ++i)
        {
            var perspVm = (PerspectiveRectangleViewModel)_perspectiveRectangles[i];
            // The origin comes from the offset list here, (0, 0) for camera 0, unlike the
            // accumulated origins used in validation when no offsets are selected.
            var desiredOffset = GetWorldOrigin(i);
            perspectiveInfos[i] = perspVm.GetSimplePerspectiveInfo(desiredOffset);
        } 

        IReadOnlyList<IComputedCalibration2D>? calibrations2D;
        try
        {
            SimpleCalibrationService.Calibrate(perspectiveInfos);

            var computedCalibrations = SimpleCalibrationService.ComputeAndGetCalibrations();

            calibrations2D = computedCalibrations?.Cast<IComputedCalibration2D>().ToArray();
        }
        catch (Exception ex)
        {
            // On failure, projection errors and both info strings are cleared before returning, so
            // no values from an earlier successful run remain shown.
            Log.Error("Calibration failed.", ex);
            foreach (PerspectiveRectangleViewModel rect in _perspectiveRectangles)
                rect.SetProjectionErrorPx(null);
            WorkingDistancesInfo = null;
            PixelSizesInfo = null;
            return;
        }

        if (calibrations2D == null)
            throw new InvalidOperationException("Logic error - computed calibration 2D expected.");

        WorkingDistancesInfo = CalibrationUtils.GetWorkingDistancesInfo(calibrations2D, LengthUnit);
        PixelSizesInfo = CalibrationUtils.GetAveragePixelSizeInfo(calibrations2D, LengthUnit);

        if (_perspectiveRectangles != null)
        {
            // Runs over the returned calibrations and relies on a rectangle existing at each of
            // their indices.
            for (int index = 0; index < calibrations2D.Count; ++index)
            {
                double projectionErrorsPx = calibrations2D[index].GetProjectionErrorsPx();
                ((PerspectiveRectangleViewModel)_perspectiveRectangles[index])
                    .SetProjectionErrorPx(projectionErrorsPx);
            }
        }
    }

    private Point2D GetWorldOrigin(int cameraIndex)
    {
        // Camera 0 never reads the offset list, so a single-camera setup with no offsets works.
        return new Point2D(((cameraIndex > 0) ? _rectangleOffsets[cameraIndex - 1].OffsetX : 0),
            ((cameraIndex > 0) ? _rectangleOffsets[cameraIndex - 1].OffsetY : 0));
    }

    private void SizeVmOnPropertyChanged(object? sender, PropertyChangedEventArgs e)
    {
        // Only width and height changes recompute and redraw; other size properties are ignored.
        if (e.PropertyName is nameof(PhysicalRectangleViewModel.Width) or nameof(PhysicalRectangleViewModel.Height))
        {
            RecomputeCalibration();
            ImageCanvas?.RefreshCanvas();
        }
    }

    private void PerspectiveRectangleOnPropertyChanged(object? sender, PropertyChangedEventArgs e)
    {
        // Text edits only redraw. The calibration is recomputed when the rectangle is committed
        // through CommitPerspectiveRectangle.
        if ((e.PropertyName == nameof(PerspectiveRectangleViewModel.TextPt0)) ||
            (e.PropertyName == nameof(PerspectiveRectangleViewModel.TextX)) ||
            (e.PropertyName == nameof(PerspectiveRectangleViewModel.TextY)))
        { 
            ImageCanvas?.RefreshCanvas();
        }
    }

    private void OriginOffsetOnPropertyChanged(object? sender, PropertyChangedEventArgs e)
    {
        if ((e.PropertyName == nameof(OriginOffsetViewModel.OffsetX)) || (e.PropertyName == nameof(OriginOffsetViewModel.OffsetY)))
        {
            RecomputeCalibration();
        }

        // The canvas is refreshed for every offset property change, not just OffsetX and OffsetY.
        ImageCanvas?.RefreshCanvas();
    }

    public override void Cleanup()
    {
        base.Cleanup();

        // Handlers are detached before clearing so that removed view models can no longer trigger
        // recomputation.
        foreach (var rectangleVm in _perspectiveRectangles)
            rectangleVm.PropertyChanged -= PerspectiveRectangleOnPropertyChanged;
        foreach (var sizeVm in _rectangleSizes)
            sizeVm.PropertyChanged -= SizeVmOnPropertyChanged;
        foreach (var offsetVm in _rectangleOffsets)
            offsetVm.PropertyChanged -= OriginOffsetOnPropertyChanged;

        _perspectiveRectangles.Clear();
        _rectangleSizes.Clear();
        _rectangleOffsets.Clear();

        WorkingDistancesInfo = null;
        PixelSizesInfo = null;
        HasMultipleRectangles = false;
        HasOffsetSelection = false;
    }
}
