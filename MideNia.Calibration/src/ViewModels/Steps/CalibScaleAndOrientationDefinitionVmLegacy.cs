/*
 * Turns user input into a simple 2D calibration. For each camera AOI, the user places an origin
 * point and an X-axis point on the image, enters the physical X-axis length and, when there is
 * more than one AOI, an origin offset relative to camera 0. InitializeMarkers builds parallel
 * per-camera collections. The two PropertyChanged handlers and CommitCoordinateSystem feed edits
 * into RecomputeCalibration, which calibrates and refreshes the working-distance and pixel-size
 * texts. GetValidationErrors builds its own coordinate inputs from the same collections, checks
 * them and calibrates once more. Cleanup empties all of this state.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using System.Threading.Tasks;
using Privenex.Application.Requests.Calibration.Commands;
using Privenex.Application.Requests.Calibration.Dtos;
using Privenex.Application.Requests.Calibration.Services;
using MideNia.Common.Camera.ViewModels;
using MideNia.Common.Canvas.ViewModels.Probes.Common;
using MideNia.Common.Controls.ViewModel;
using MideNia.Common.Devices;
using GalriNor.Types.Geometry;
using GalriNor.Types.Geometry.Lines;
using MediatR;
using Prism.Commands;
using WpfCanvas.Overlays.Markers.ViewModels;

namespace MideNia.Calibration.ViewModels.Steps;

/// <summary>
/// Provides a view model for defining a scale and orientation calibration step using optional offset modifications, which
/// allows the user to define a custom world origin offset.
/// </summary>
/// <remarks>
/// <para>This view model extends <see cref="CalibDefinitionVmBaseLegacy"/> and
/// manages user interaction for defining the scale and orientation of the spatial coordinate system. The actual
/// calibration is performed by <see cref="Privenex.Application.Requests.Calibration.Services.ISimpleCalibrationServiceLegacy"/> via <see cref="CalibDefinitionVmBaseLegacy.CalibrationService"/>.</para>
/// 
/// <para>When more than one AOI is defined, <c>HasOffsetSelection</c> is <c>true</c> and an origin offset relative to
/// the first camera can be entered for every further camera.</para>
/// 
/// <para>The class manages the initialization of coordinate system markers for each image, coordinate system and physical
/// lengths along the X axis, and recalculates calibration parameters based on user input.</para>
/// </remarks>
public class CalibScaleAndOrientationDefinitionVmLegacy
    : CalibDefinitionVmBaseLegacy, ICalibScaleAndOrientationDefinitionVmLegacy
{
    /// <summary>
    /// The cast runs on every access, so it always reflects whatever CalibrationService currently
    /// holds; it fails if that object does not implement the simple legacy interface.
    /// </summary>
    private Privenex.Application.Requests.Calibration.Services.ISimpleCalibrationServiceLegacy SimpleCalibrationService
        => (Privenex.Application.Requests.Calibration.Services.ISimpleCalibrationServiceLegacy)CalibrationService;

    /// <summary>
    /// Index i holds camera i's origin/X-axis markers. The same index in _coordinateLengths holds
    /// camera i's physical X-axis length.
    /// </summary>
    private readonly ObservableCollection<ICoordinateSystemViewModel> _inputCoordinateLines = [];
    private readonly ObservableCollection<PhysicalLengthViewModel> _coordinateLengths = [];
    /// <summary>
    /// Shifted by one against the other two collections: entry k holds the offset of camera k + 1
    /// relative to camera 0.
    /// </summary>
    private readonly ObservableCollection<OriginOffsetViewModel> _coordinateOffsets = [];

    /// <inheritdoc />
    public CalibScaleAndOrientationDefinitionVmLegacy(
        IMediator mediator, ICameraControlViewModel cameraControlViewModel,
        IDeviceControlViewModel deviceControlViewModel)
        : base(mediator, cameraControlViewModel, deviceControlViewModel)
    {
        // The camera control may be absent, so the shutter flag is set only when one exists.
        if (CameraControlViewModel != null)
        {
            CameraControlViewModel.IsIndependentShutterAvailable = true;
        }
        
        // The read-only wrappers expose the live private collections, so bound views see every
        // Clear/Add while only this class can change them.
        InputCoordinateLines = new ReadOnlyObservableCollection<ICoordinateSystemViewModel>(_inputCoordinateLines);
        CoordinateLengths = new ReadOnlyObservableCollection<PhysicalLengthViewModel>(_coordinateLengths);
        CoordinateOffsets = new ReadOnlyObservableCollection<OriginOffsetViewModel>(_coordinateOffsets);
    }

    /// <summary>
    /// Gets the read-only collection of coordinate system view models representing the lines used for input.
    /// </summary>
    public ReadOnlyObservableCollection<ICoordinateSystemViewModel> InputCoordinateLines { get; }

    /// <summary>
    /// Gets the read-only collection of physical length view models, representing the available length elements in the
    /// user interface.
    /// </summary>
    public ReadOnlyObservableCollection<PhysicalLengthViewModel> CoordinateLengths { get; }
    
    /// <summary>
    /// Gets the read-only collection of offset view models representing the available origin offsets between the
    /// coordinate systems.
    /// </summary>
    public ReadOnlyObservableCollection<OriginOffsetViewModel> CoordinateOffsets { get; }

    private string? workingDistancesInfo;

    /// <summary>
    /// Gets information about the working distances of the computed calibrations.
    /// </summary>
    public string? WorkingDistancesInfo
    {
        get => workingDistancesInfo;
        private set
        {
            // Ordinal equality skips notifications when the text is unchanged, including null to
            // null.
            if (string.Equals(workingDistancesInfo, value, StringComparison.Ordinal)) return;
            workingDistancesInfo = value;
            OnPropertyChanged();
        }
    }

    private string? pixelSizesInfo;

    /// <summary>
    /// Gets information about the average pixel sizes of the computed calibrations.
    /// </summary>
    public string? PixelSizesInfo
    {
        get => pixelSizesInfo;
        private set
        {
            if (string.Equals(pixelSizesInfo, value, StringComparison.Ordinal)) return;
            pixelSizesInfo = value;
            OnPropertyChanged();
        }
    }

    private bool hasOffsetSelection;

    /// <summary>
    /// Gets a value indicating whether offset selection is available.
    /// </summary>
    public bool HasOffsetSelection
    {
        get => hasOffsetSelection;
        private set
        {
            if (hasOffsetSelection == value) return;
            hasOffsetSelection = value;
            OnPropertyChanged();
        }
    }

    /// <inheritdoc />
    public override bool ConfirmDiscard => false;

    /// <inheritdoc />
    public override string? GetValidationErrors()
    {
        // Validation is only meaningful after a configuration step has been assigned; without one
        // this is a usage error, not a validation message.
        if (CalibConfigurationStep == null) throw new InvalidOperationException("Configuration step is not assigned.");
        // One marker set and one length per camera are required; offsets number one fewer because
        // camera 0 is the reference.
        if (InputCoordinateLines.Count != CameraCount
            || CoordinateLengths.Count != CameraCount
            || (HasOffsetSelection && (CoordinateOffsets.Count != CameraCount - 1)))
            return Resources.Strings.InvalidComponentCount;

        var coordSystemInfos = new SimpleCoordSystemInfo[CameraCount];
        // Running origin used when no offset is entered. With lengths 10 and 20, camera 0 gets
        // origin (0, 0) and the next camera without an offset gets (1000, 1000), since each step
        // adds length × 100 to both axes.
        double offset = 0;
        for (int i = 0; i < CameraCount; i++)
        {
            // The concrete type is needed for Pt0/PtX; every entry comes from
            // CreateCoordinateSystemVmForAoi.
            CoordinateSystemViewModel coordSystemVm = (CoordinateSystemViewModel)InputCoordinateLines[i];
            PhysicalLengthViewModel pl = CoordinateLengths[i];
            double worldOriginOffsetX, worldOriginOffsetY;

            if (!coordSystemVm.Pt0.HasValue || !coordSystemVm.PtX.HasValue)
                return string.Format(Resources.Strings.PointsMustBeSpecified, i);
            // Both points must lie in camera i's own image; a point dragged into another camera's
            // AOI is rejected.
            if (coordSystemVm.Pt0.Value.CameraIndex != i || coordSystemVm.PtX.Value.CameraIndex != i)
                return string.Format(Resources.Strings.PointsMustBelongToCamera, i);
            if (pl.Value <= 0)
                return string.Format(Resources.Strings.XAxisLengthMustBePositive, i);
            // Pixel distance between origin and X point; coincident points give 0 and would make
            // the division below undefined.
            double xAxisLengthP = new Line2D(coordSystemVm.Pt0.Value.PointPx, coordSystemVm.PtX.Value.PointPx).Length;
            if (xAxisLengthP <= 0)
                return string.Format(Resources.Strings.XAxisLengthZero, i);
            
            // Entered offsets replace the running origin only for cameras 1 and up, and only when
            // offset selection is active.
            if (HasOffsetSelection && i > 0)
            {
                worldOriginOffsetX = CoordinateOffsets[i - 1].OffsetX;
                worldOriginOffsetY = CoordinateOffsets[i - 1].OffsetY;
            }
            else
            {
                worldOriginOffsetX = offset;
                worldOriginOffsetY = offset;
                offset += pl.Value * 100d;
            }
            
            // PixelSize is physical units per pixel; for example, 50 mm over a 200 px axis gives
            // 0.25 mm/px.
            coordSystemInfos[i] = new SimpleCoordSystemInfo
            {
                XAxis0Px = new Line2D(coordSystemVm.Pt0.Value.PointPx, coordSystemVm.PtX.Value.PointPx),
                WorldOrigin = new Point2D(worldOriginOffsetX, worldOriginOffsetY),
                PixelSize = pl.Value / xAxisLengthP
            };
        }
        
        // Service failures are reported as the validation message. A null return means the input
        // is valid.
        try
        {
            SimpleCalibrationService.Calibrate(coordSystemInfos);
        }
        catch (Exception e)
        {
            return e.Message;
        }

        return null;
    }

    /// <summary>
    /// Commits the coordinate system view model to the model.
    /// </summary>
    public void CommitCoordinateSystem(CoordinateSystemViewModel coordinateSystemVm)
    {
        // IndexOf returns -1 for a view model that is not in this class's collection; that index
        // is passed on to IsCameraPointValid.
        if (coordinateSystemVm == null) throw new ArgumentNullException(nameof(coordinateSystemVm));
        
        var index = _inputCoordinateLines.IndexOf(coordinateSystemVm);
        // If either point is invalid for this camera, the points are restored and nothing is
        // committed or recalculated.
        if (!IsCameraPointValid(coordinateSystemVm.Pt0, index) || !IsCameraPointValid(coordinateSystemVm.PtX, index))
        {
            coordinateSystemVm.RestoreAllPoints();
            return;
        }

        PhysicalLengthViewModel pl = _coordinateLengths[index];
        // The length is recomputed from the edited points, starting from the current value, so
        // moving the markers can change the entered length.
        pl.Value = coordinateSystemVm.GetPhysicalLength(pl.Value);
        
        // The points are stored before RecomputeCalibration runs on the new geometry.
        coordinateSystemVm.StoreAllPoints();
        RecomputeCalibration();
    }

    /// <inheritdoc />
    public override async Task InitializeAsync(ICalib2dConfigurationStepVmLegacy configurationStep,
        IReadOnlyList<IComputedCameraModel> cameraModels, string? originalCalibrationId)
    {
        // Base initialization must finish before RecomputeCalibration reads CameraCount, the
        // collections and the service. ConfigureAwait(true) keeps the continuations on the
        // captured context, where the property change notifications are raised.
        await base.InitializeAsync(configurationStep, cameraModels, originalCalibrationId).ConfigureAwait(true);
        RecomputeCalibration();

        await RefreshOriginalCoordinateSystem().ConfigureAwait(true);
    }

    protected override void InitializeMarkers(IReadOnlyList<Size2I> aoiSizes)
    {
        // Old markers are discarded so that reinitialization never mixes AOIs from a previous
        // configuration.
        _inputCoordinateLines.Clear();
        _coordinateLengths.Clear();
        _coordinateOffsets.Clear();
        // Offsets are offered only when there are at least two AOIs; a single camera keeps its
        // origin at (0, 0).
        HasOffsetSelection = aoiSizes.Count > 1;

        for (int i = 0; i < aoiSizes.Count; i++)
        {
            var imageSize = aoiSizes[i];
            var axisSize = GetCoordinateSystemAxisSize(imageSize);

            var coordinateSystemVm = CreateCoordinateSystemVmForAoi(imageSize, axisSize, i);
            
            OriginOffsetViewModel? dist = null;
            // Camera 0 never gets an offset entry, which keeps the one-place shift between
            // _coordinateOffsets and the per-camera collections.
            if (HasOffsetSelection && i > 0)
            {
                dist = new OriginOffsetViewModel($"C0 → C{i}", 0);
                dist.PropertyChanged += OffsetVmOnPropertyChanged;
                _coordinateOffsets.Add(dist);
            }
            PhysicalLengthViewModel pl = new PhysicalLengthViewModel($"C{i}", axisSize, LengthUnit);
            pl.PropertyChanged += LengthVmOnPropertyChanged;

            // Camera 0, and every camera when there is only one AOI, shows origin (0, 0) on its
            // label.
            var offsetX = dist?.OffsetX ?? 0;
            var offsetY = dist?.OffsetY ?? 0;
            coordinateSystemVm.UpdateTextPt0(offsetX, offsetY, pl.ElementName);
            coordinateSystemVm.TextX = $"X: {pl.GetCanvasString()}";
            
            _inputCoordinateLines.Add(coordinateSystemVm);
            _coordinateLengths.Add(pl);
        }
    }

    /// <summary>
    /// Places a square of side axisSize centred in the image, with the origin at its lower-left
    /// corner, X to the right and Y upward (smaller pixel y). For a 1000×800 image and axis 200:
    /// origin (400, 500), X (600, 500), Y (400, 300).
    /// </summary>
    private static CoordinateSystemViewModel CreateCoordinateSystemVmForAoi(Size2I imageSize, int axisSize, int cameraId)
    {
        var beginning = new Point2D(imageSize.Width * 0.5 - axisSize * 0.5, 
            imageSize.Height * 0.5 + axisSize * 0.5);
        var x = new Point2D(imageSize.Width * 0.5 + axisSize * 0.5, 
            imageSize.Height * 0.5 + axisSize * 0.5);
        var y = new Point2D(imageSize.Width * 0.5 - axisSize * 0.5, 
            imageSize.Height * 0.5 - axisSize * 0.5);
        
        return new CoordinateSystemViewModel(beginning, x, y, cameraId);
    }

    protected override async Task<ICalibrationService> CreateCalibrationServiceAsync(
        IReadOnlyList<CameraInfoDto> cameraInfoDtos,
        CalibrationSettingsDto calibrationSettings, IReadOnlyList<IComputedCameraModel> computedCameraModels)
    {
        // The service is created through the mediator with the unit name from the grid settings.
        var unitName = calibrationSettings.GridInfo.UnitName;
        var createCalibrationService = 
            new CreateSimpleCalibrationServiceLegacy(cameraInfoDtos, computedCameraModels, unitName, 0m);
        return await Mediator.Send(createCalibrationService).ConfigureAwait(true);
    }
    
    /// <summary>
    /// Builds one coordinate system per camera from its markers, length and origin, then calibrates
    /// and refreshes both info texts. A calibration exception is logged and clears both texts
    /// instead of propagating, because this runs from UI change handlers.
    /// </summary>
    private void RecomputeCalibration()
    {
        // Both info texts are formatted in LengthUnit, so a missing unit is treated as a usage
        // error.
        if (LengthUnit == null) throw new InvalidOperationException("Length unit is not set.");
        
        var coordSystemInfos = new SimpleCoordSystemInfo[CameraCount];
        for (int i = 0; i < CameraCount; i++)
        {
            var worldOrigin = GetWorldOrigin(i);
            var pl = CoordinateLengths[i];
            var inputCoordinateLine = (CoordinateSystemViewModel)_inputCoordinateLines[i];
            coordSystemInfos[i] = inputCoordinateLine.GetCoordSystemInfo(worldOrigin, pl.Value);
        }

        IReadOnlyList<IComputedCalibration2D>? computedCalibrations;
        try
        {
            SimpleCalibrationService.Calibrate(coordSystemInfos);
            computedCalibrations = SimpleCalibrationService.ComputeAndGetCalibrations()?
                .Cast<IComputedCalibration2D>()
                .ToArray();
        }
        catch (Exception e)
        {
            Log.Error("Calibration failed.", e);
            WorkingDistancesInfo = null;
            PixelSizesInfo = null;
            return;
        }
        // A successful Calibrate is expected to yield 2D calibrations; a null result is treated as
        // a logic error rather than a calibration failure.
        if (computedCalibrations == null) 
            throw new InvalidOperationException("Logic error - computed calibration 2D expected.");

        WorkingDistancesInfo = 
            CalibrationUtils.GetWorkingDistancesInfo(computedCalibrations, LengthUnit);
        PixelSizesInfo = 
            CalibrationUtils.GetAveragePixelSizeInfo(computedCalibrations, LengthUnit);
    }

    /// <summary>
    /// Camera 0 is the world reference at (0, 0); camera i reads offset entry i − 1. Cameras 1 and
    /// up therefore need offset entries, which InitializeMarkers creates whenever there is more
    /// than one AOI.
    /// </summary>
    private Point2D GetWorldOrigin(int cameraIndex)
    {
        return
            new Point2D(cameraIndex > 0 ? _coordinateOffsets[cameraIndex - 1].OffsetX : 0.0, 
                cameraIndex > 0 ? _coordinateOffsets[cameraIndex - 1].OffsetY : 0.0);
    }

    /// <summary>
    /// No property name filter is applied here, so any change on a length view model updates the X
    /// label, recalculates and redraws the canvas.
    /// </summary>
    private void LengthVmOnPropertyChanged(object? sender, PropertyChangedEventArgs e)
    {
        var pl = (PhysicalLengthViewModel)sender!;
        var camIndex = CoordinateLengths.IndexOf(pl);
        _inputCoordinateLines[camIndex].TextX = $"X: {pl.GetCanvasString()}";
        RecomputeCalibration();
        ImageCanvas?.RefreshCanvas();
    }

    private void OffsetVmOnPropertyChanged(object? sender, PropertyChangedEventArgs e)
    {
        // Only offset value changes matter; other notifications from the offset view model are
        // ignored.
        if (e.PropertyName is not (nameof(OriginOffsetViewModel.OffsetX) or nameof(OriginOffsetViewModel.OffsetY)))
            return;

        // Recalculation happens before the label update, so the info texts are already current
        // when the canvas is redrawn.
        RecomputeCalibration();

        var offsetVm = (OriginOffsetViewModel)sender!;
        // Here, the coordOffset corresponds to the index + 1 (because the offset is between 0th and some other camera)
        var camIndex = _coordinateOffsets.IndexOf(offsetVm) + 1;

        // Guards against an offset whose camera no longer has markers, e.g. after Cleanup.
        if (_inputCoordinateLines != null && camIndex < _inputCoordinateLines.Count)
        {
            var coordSystemVm = (CoordinateSystemViewModel)_inputCoordinateLines[camIndex];
            var pl = _coordinateLengths[camIndex];
            coordSystemVm.UpdateTextPt0(offsetVm.OffsetX, offsetVm.OffsetY, pl.ElementName);
            ImageCanvas?.RefreshCanvas();
        }
    }

    /// <inheritdoc />
    public override void Cleanup()
    {
        // The base is cleaned up first; afterwards the collections and exposed state are reset so
        // that the next InitializeMarkers starts empty.
        base.Cleanup();
        _inputCoordinateLines.Clear();
        _coordinateLengths.Clear();
        _coordinateOffsets.Clear();
        WorkingDistancesInfo = null;
        PixelSizesInfo = null;
        HasOffsetSelection = false;
    }
}
