/*
 * View model for a perspective calibration step. For each camera area of interest it builds a
 * four-point pixel rectangle and pairs it with a physical width and height. When the cameras share
 * one coordinate system, it also pairs each later camera with an origin offset from C0.
 * InitializeMarkers rebuilds these parallel collections, CommitPerspectiveRectangle accepts or
 * reverts edited corners, and the helper-line commands add lines to or remove them from the
 * rectangle chosen by name. GetValidationErrors turns everything into SimplePerspectiveInfo
 * entries and runs the calibration, returning null or an error text, and Cleanup resets all state.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using System.Threading.Tasks;
using Privenex.Application.Requests.Devices.Queries;
using GalriNor.Types.Calibration;
using Prism.Commands;
using Privenex.Application.Requests.Calibration.Services;
using MideNia.Calibration.ViewModels.Markers;
using GalriNor.Types;
using GalriNor.Types.Geometry;
using MediatR;
using Privenex.Application.Requests.Calibration.Dtos;
using Privenex.Application.Requests.Calibration.Commands;
using Privenex.Application.Requests.Calibration.Factories;
using MideNia.Calibration.Resources;
using MideNia.Common.Camera.ViewModels;
using MideNia.Common.Devices;
using WpfCanvas.Overlays.Markers.ViewModels;

namespace MideNia.Calibration.ViewModels.Steps;

public class CalibPerspectiveDefinitionVm : CalibDefinitionVmBase, ICalibPerspectiveDefinitionVm
{
    /// <summary>
    /// Starting value of HelperLineCoordinate, which Cleanup restores; MaxHelperLineCoordinate
    /// falls back to its own literal 100 when no rectangle is selected.
    /// </summary>
    private const decimal DefaultHelperLineCoordinate = 100;

    private readonly IPerspectiveHelperServiceFactory _helperServiceFactory;
    /// <summary>
    /// These four private collections are exposed only through read-only wrappers. Index i of
    /// rectangles and sizes belongs to camera i, while offset index i - 1 belongs to camera i.
    /// </summary>
    private readonly ObservableCollection<IPerspectiveRectangleViewModel> _perspectiveRectangles = new();
    private readonly ObservableCollection<PhysicalRectangleViewModel> _rectangleSizes = new();
    private readonly ObservableCollection<OriginOffsetViewModel> _rectangleOffsets = new();
    private readonly ObservableCollection<HelperLineViewModel> _helperLines = new();
    private bool _hasMultipleRectangles;
    private bool _hasOffsetSelection;
    private IReadOnlyList<string>? _rectangleNames;
    private string? _selectedRectangleName;
    private HelperLineOrientation _selectedOrientation;
    private decimal _helperLineCoordinate = DefaultHelperLineCoordinate;

    public CalibPerspectiveDefinitionVm(
        IMediator mediator,
        IPerspectiveHelperServiceFactory helperServiceFactory,
        ICameraControlViewModel cameraControlViewModel,
        IDeviceControlViewModel deviceControlViewModel)
        : base(mediator, cameraControlViewModel, deviceControlViewModel)
    {
        // A null factory stops construction at once instead of failing later, when the first
        // rectangle is built.
        _helperServiceFactory = helperServiceFactory ??
                                throw new NullReferenceException(nameof(helperServiceFactory));

        if(CameraControlViewModel != null)
        {
            CameraControlViewModel.IsIndependentShutterAvailable = true;
        }

        PerspectiveRectangles = new ReadOnlyObservableCollection<IPerspectiveRectangleViewModel>(
            _perspectiveRectangles);
        RectangleSizes = new ReadOnlyObservableCollection<PhysicalRectangleViewModel>(
            _rectangleSizes);
        RectangleOffsets = new ReadOnlyObservableCollection<OriginOffsetViewModel>(
            _rectangleOffsets);
        HelperLines = new ReadOnlyObservableCollection<HelperLineViewModel>(
            _helperLines);
        AddHelperLineCommand = new DelegateCommand(OnAddHelperLine);
        RemoveHelperLineCommand = new DelegateCommand<HelperLineViewModel>(OnRemoveHelperLine);
    }

    /// <summary>
    /// Casts whatever service the base holds; a service of another kind makes this cast throw when
    /// validation runs.
    /// </summary>
    private ISimpleCalibrationService SimpleCalibrationService => (ISimpleCalibrationService)CalibrationService!;

    public ReadOnlyObservableCollection<IPerspectiveRectangleViewModel> PerspectiveRectangles { get; }

    public ReadOnlyObservableCollection<PhysicalRectangleViewModel> RectangleSizes { get; }

    public ReadOnlyObservableCollection<OriginOffsetViewModel> RectangleOffsets { get; }

    public ReadOnlyObservableCollection<HelperLineViewModel> HelperLines { get; }

    public DelegateCommand AddHelperLineCommand { get; }

    public DelegateCommand<HelperLineViewModel> RemoveHelperLineCommand { get; }

    public bool HasMultipleRectangles
    {
        get => _hasMultipleRectangles;
        private set
        {
            if(_hasMultipleRectangles == value)
            {
                return;
            }

            _hasMultipleRectangles = value;
            OnPropertyChanged(nameof(HasMultipleRectangles));
        }
    }

    public bool HasOffsetSelection
    {
        get => _hasOffsetSelection;
        private set
        {
            if(_hasOffsetSelection == value)
            {
                return;
            }

            _hasOffsetSelection = value;
            OnPropertyChanged(nameof(HasOffsetSelection));
        }
    }

    public IReadOnlyList<string>? RectangleNames
    {
        get => _rectangleNames;
        private set
        {
            if(Equals(_rectangleNames, value))
            {
                return;
            }

            _rectangleNames = value;
            OnPropertyChanged(nameof(RectangleNames));
        }
    }

    public string? SelectedRectangleName
    {
        get => _selectedRectangleName;
        set
        {
            // Ordinal comparison, so names differing only in case count as different selections.
            if(string.Equals(_selectedRectangleName, value, StringComparison.Ordinal))
            {
                return;
            }

            _selectedRectangleName = value;
            // Both the size lookup and the coordinate limit derive from the name, so bindings on
            // them are told to re-read.
            OnPropertyChanged(nameof(SelectedRectangleSize));
            OnPropertyChanged(nameof(MaxHelperLineCoordinate));
            OnPropertyChanged(nameof(SelectedRectangleName));
        }
    }

    /// <summary>
    /// Matches the selected name against the element names given as "C{i}" when the markers are
    /// built. No match, or more than one, throws.
    /// </summary>
    private PhysicalRectangleViewModel SelectedRectangleSize =>
        _rectangleSizes.SingleOrDefault(item => item.ElementName == SelectedRectangleName) ??
        throw new InvalidOperationException("Logic error - unable to match a helper line with a rectangle.");

    public HelperLineOrientation SelectedOrientation
    {
        get => _selectedOrientation;
        set
        {
            if(_selectedOrientation == value)
            {
                return;
            }

            _selectedOrientation = value;
            OnPropertyChanged(nameof(MaxHelperLineCoordinate));
            OnPropertyChanged(nameof(SelectedOrientation));
        }
    }

    public decimal HelperLineCoordinate
    {
        get => _helperLineCoordinate;
        set
        {
            if(decimal.Equals(_helperLineCoordinate, value))
            {
                return;
            }

            _helperLineCoordinate = value;
            OnPropertyChanged(nameof(HelperLineCoordinate));
        }
    }

    /// <summary>
    /// Upper bound for a new helper line in the rectangle's physical units. For example, with "C1"
    /// selected at width 50 and height 30, Vertical yields 50 and Horizontal yields 30, and with no
    /// selection the bound is 100.
    /// </summary>
    public double MaxHelperLineCoordinate =>
        string.IsNullOrEmpty(SelectedRectangleName)
            ? 100
            : SelectedOrientation switch
            {
                HelperLineOrientation.Vertical => SelectedRectangleSize.Width,
                HelperLineOrientation.Horizontal => SelectedRectangleSize.Height,
                _ => throw new ArgumentOutOfRangeException(nameof(SelectedOrientation)),
            };

    public override bool ConfirmDiscard => false;

    /// <summary>
    /// Validation runs the calibration itself. It returns null on success, otherwise a localized
    /// message or the calibration exception's message.
    /// </summary>
    public override string? GetValidationErrors()
    {
        if(CalibConfigurationStep == null)
        {
            throw new InvalidOperationException("Configuration step is not assigned.");
        }

        // Offsets are one fewer than cameras because C0 has no offset entry; the offset count is
        // checked only when offsets are in use.
        if(PerspectiveRectangles.Count != CameraCount || RectangleSizes.Count != CameraCount ||
           (HasOffsetSelection && RectangleOffsets.Count != CameraCount - 1))
        {
            return MideNia.Calibration.Resources.Strings.InvalidComponentCount;
        }

        var perspectives = new SimplePerspectiveInfo[CameraCount];

        double xAcc = 0;
        double yAcc = 0;
        for(int i = 0; i < CameraCount; i++)
        {
            // The cast holds for rectangles created by CreatePerspectiveRectangleVmForAoi, which
            // is how InitializeMarkers fills the collection.
            var fromGrid = (PerspectiveRectangleViewModel)PerspectiveRectangles[i];
            var physicalSize = RectangleSizes[i];

            if(fromGrid.Pt0 == null ||
               fromGrid.PtX == null ||
               fromGrid.PtY == null ||
               fromGrid.PtXy == null)
            {
                return string.Format(MideNia.Calibration.Resources.Strings.RectangleMustBeSpecified, i);
            }

            // Every corner must lie in camera i's own image; the message index is the camera
            // number.
            if(fromGrid.Pt0.Value.CameraIndex != i ||
               fromGrid.PtX.Value.CameraIndex != i ||
               fromGrid.PtY.Value.CameraIndex != i ||
               fromGrid.PtXy.Value.CameraIndex != i)
            {
                return string.Format(MideNia.Calibration.Resources.Strings.RectangleMustBelongToCamera, i);
            }

            if(physicalSize.Width <= 0 || physicalSize.Height <= 0)
            {
                return string.Format(MideNia.Calibration.Resources.Strings.RectangleDimensionsMustBePositive, i);
            }

            double xOffset;
            double yOffset;
            // Camera 0 always takes the else branch, so its origin is (0, 0) even when offsets are
            // selected.
            if(HasOffsetSelection && i > 0)
            {
                xOffset = RectangleOffsets[i - 1].OffsetX;
                yOffset = RectangleOffsets[i - 1].OffsetY;
            }
            else
            {
                // Without explicit offsets, each rectangle's origin sits past the scaled sizes of
                // all earlier ones. With widths 10, 20 and heights 5, 8, camera 0 gets (0, 0),
                // camera 1 gets (1000, 500), and a third camera would get (3000, 1300).
                xOffset = xAcc;
                yOffset = yAcc;

                xAcc += physicalSize.Width * 100;
                yAcc += physicalSize.Height * 100;
            }

            var rectPx = new Quad2D
            {
                Pt0 = fromGrid.Pt0.Value.PointPx,
                PtX = fromGrid.PtX.Value.PointPx,
                PtY = fromGrid.PtY.Value.PointPx,
                PtXy = fromGrid.PtXy.Value.PointPx,
            };

            perspectives[i] = new SimplePerspectiveInfo
            {
                RectanglePx = rectPx,
                WidthMm = physicalSize.Width,
                HeightMm = physicalSize.Height,
                WorldOrigin = new Point2D(xOffset, yOffset),
            };
        }

        try
        {
            // Any failure inside the calibration is turned into the returned validation message
            // rather than propagated.
            SimpleCalibrationService.Calibrate(perspectives, CalibConfigurationStep.CamerasIndependent);
        }
        catch(Exception ex)
        {
            return ex.Message;
        }

        return null;
    }

    /// <summary>
    /// Called after a rectangle's corners were edited. It either keeps the edit as the new snapshot
    /// or reverts to the last snapshot.
    /// </summary>
    public void CommitPerspectiveRectangle(IPerspectiveRectangleViewModel perspectiveRectangleVm)
    {
        if(perspectiveRectangleVm == null)
        {
            throw new ArgumentNullException(nameof(perspectiveRectangleVm));
        }

        var vm = (PerspectiveRectangleViewModel)perspectiveRectangleVm;

        // The position in the collection is the camera index the corners must carry; a rectangle
        // not in the collection yields -1.
        int index = _perspectiveRectangles.IndexOf(perspectiveRectangleVm);
        // Validate camera index and convexity
        if(IsCameraPointValid(vm.Pt0, index) && IsCameraPointValid(vm.PtX, index) &&
           IsCameraPointValid(vm.PtY, index) && IsCameraPointValid(vm.PtXy, index) &&
           vm.IsRectangleConvex() && vm.IsNonSelfIntersecting())
        {
            // store current state of all points
            vm.StoreAllPoints();
        }
        else
        {
            // restore previous state of all points
            vm.RestoreAllPoints();
        }
    }

    /// <summary>
    /// ConfigureAwait(true) resumes on the captured context, so the bound collections and
    /// properties touched afterwards are updated there.
    /// </summary>
    public override async Task InitializeAsync(
        ICalib2dConfigurationStepVm configurationStep,
        ICalib2dCalibrationMethodStepVm calibrationMethodStep,
        IReadOnlyList<IComputedCalibration>? cameraModels,
        string? originalCalibrationId)
    {
        await base.InitializeAsync(
            configurationStep,
            calibrationMethodStep,
            cameraModels,
            originalCalibrationId).ConfigureAwait(true);

        // Runs only after the base initialization has completed.
        await RefreshOriginalCoordinateSystem(0).ConfigureAwait(true);
    }

    /// <summary>
    /// Builds one rectangle, one size and, when applicable, one offset per area of interest.
    /// </summary>
    protected override void InitializeMarkers(
        IReadOnlyList<Size2I> aoiSizes,
        IReadOnlyList<IComputedCalibration>? cameraModels,
        bool camerasIndependent)
    {
        // Helper lines are cleared here, because the rebuilt rectangles do not carry lines added
        // earlier.
        _helperLines.Clear();
        _perspectiveRectangles.Clear();
        _rectangleSizes.Clear();
        _rectangleOffsets.Clear();

        // Offsets are needed only when there are several cameras and they share a coordinate
        // system.
        HasMultipleRectangles = aoiSizes.Count > 1;
        HasOffsetSelection = HasMultipleRectangles && !camerasIndependent;

        for(int i = 0; i < aoiSizes.Count; i++)
        {
            var aoiSize = aoiSizes[i];
            int axisSize = GetCoordinateSystemAxisSize(aoiSize);

            // Starts as a square whose sides equal the axis size, expressed in the step's length
            // unit.
            var sizeVm = new PhysicalRectangleViewModel($"C{i}", axisSize, axisSize, LengthUnit);
            // Any size change updates the coordinate limit and redraws the canvas.
            sizeVm.PropertyChanged += SizeVmOnPropertyChanged;
            // Without camera models each rectangle gets a null model; with them, the list must
            // hold an entry for every area of interest.
            var cameraModel = cameraModels?[i];
            var perspectiveVm = CreatePerspectiveRectangleVmForAoi(_helperServiceFactory, sizeVm, cameraModel, aoiSize, axisSize, i);

            _perspectiveRectangles.Add(perspectiveVm);
            _rectangleSizes.Add(sizeVm);

            // Each camera after the first gets an offset entry, starting at 0, relative to C0.
            if(HasOffsetSelection && i > 0)
            {
                var offsetVm = new OriginOffsetViewModel($"C0 → C{i}", 0);
                _rectangleOffsets.Add(offsetVm);
            }
        }

        // Rebuilds the name list and selects the first name, which also raises the
        // coordinate-limit change.
        RectangleNames = _rectangleSizes.Select(item => item.ElementName).ToArray();
        SelectedRectangleName = RectangleNames.FirstOrDefault();
    }

    protected override async Task<ICalibrationService> CreateCalibrationServiceAsync(
        IReadOnlyList<CameraInfoDto> cameraInfoDtos,
        CalibrationSettingsDto calibrationSettings,
        IReadOnlyList<IComputedCalibration> computedCameraModels)
    {
        string unitName = calibrationSettings.GridInfo.UnitName;
        // The unit name comes from the grid settings.
        var createCommand = new CreateSimpleCalibrationService(
            cameraInfoDtos,
            computedCameraModels,
            unitName,
            0);
        return await Mediator.Send(createCommand).ConfigureAwait(true);
    }

    /// <summary>
    /// Places a square of side axisSize centered in the image. For a 640x480 image and axis 200,
    /// Pt0 = (220, 340), PtX = (420, 340), PtY = (220, 140) and PtXy = (420, 140). Pt0 and PtX
    /// share the larger y.
    /// </summary>
    private static PerspectiveRectangleViewModel CreatePerspectiveRectangleVmForAoi(
        IPerspectiveHelperServiceFactory helperServiceFactory,
        PhysicalRectangleViewModel associatedPhysicalRectangleViewModel,
        IComputedCalibration? cameraModel,
        Size2I imageSize,
        int axisSize,
        int cameraId)
    {
        var origin = new Point2D(
            imageSize.Width * 0.5 - axisSize * 0.5,
            imageSize.Height * 0.5 + axisSize * 0.5);
        var px = new Point2D(
            imageSize.Width * 0.5 + axisSize * 0.5,
            imageSize.Height * 0.5 + axisSize * 0.5);
        var py = new Point2D(
            imageSize.Width * 0.5 - axisSize * 0.5,
            imageSize.Height * 0.5 - axisSize * 0.5);
        var pxy = new Point2D(
            imageSize.Width * 0.5 + axisSize * 0.5,
            imageSize.Height * 0.5 - axisSize * 0.5);

        var perspectiveVm = new PerspectiveRectangleViewModel(associatedPhysicalRectangleViewModel, helperServiceFactory, cameraModel)
        {
            Pt0 = new CameraPointPx(cameraId, origin, WorldMappingResult.Found),
            PtX = new CameraPointPx(cameraId, px, WorldMappingResult.Found),
            PtY = new CameraPointPx(cameraId, py, WorldMappingResult.Found),
            PtXy = new CameraPointPx(cameraId, pxy, WorldMappingResult.Found),
        };

        // Takes the first snapshot, so an initial rejected commit has a state to restore.
        perspectiveVm.StoreAllPoints();

        return perspectiveVm;
    }

    private void OnAddHelperLine()
    {
        if(ImageCanvas == null)
        {
            throw new InvalidOperationException("Logic error - image canvas must be initialized.");
        }

        var helperLineVm = new HelperLineViewModel(SelectedRectangleName!, SelectedOrientation, HelperLineCoordinate,
            LengthUnit);

        // Sizes and rectangles are parallel, so the size index selects the rectangle to draw on.
        int index = _rectangleSizes.IndexOf(SelectedRectangleSize);
        var perspectiveVm = (PerspectiveRectangleViewModel)_perspectiveRectangles[index];
        bool result;
        switch(helperLineVm.Orientation)
        {
            case HelperLineOrientation.Vertical:
                // Coordinates are decimal in the view model but double in the rectangle.
                result = perspectiveVm.AddVerticalHelperLine((double)helperLineVm.Coordinate);
                break;
            case HelperLineOrientation.Horizontal:
                result = perspectiveVm.AddHorizontalHelperLine((double)helperLineVm.Coordinate);
                break;
            default:
                throw new ArgumentOutOfRangeException(nameof(SelectedOrientation));
        }

        // A line the rectangle refuses is not listed, so the list mirrors only lines actually
        // drawn.
        if(!result)
        {
            return;
        }

        _helperLines.Add(helperLineVm);

        // Sorts by rectangle name, then orientation, then coordinate. Moves are applied in place,
        // so the same collection instance stays bound; after step i, the first i + 1 items are in
        // final order.
        var sorted = _helperLines
            .OrderBy(item => item.RectangleName)
            .ThenBy(item => item.Orientation)
            .ThenBy(item => item.Coordinate)
            .ToList();
        for(int i = 0; i < sorted.Count; i++)
        {
            _helperLines.Move(_helperLines.IndexOf(sorted[i]), i);
        }

        ImageCanvas.RefreshCanvas();
    }

    private void OnRemoveHelperLine(HelperLineViewModel helperLineVm)
    {
        if(ImageCanvas == null)
        {
            throw new InvalidOperationException("Logic error - image canvas must be initialized.");
        }

        // Finds the rectangle that owns the line by its stored name.
        var sizeVm = _rectangleSizes.SingleOrDefault(item => item.ElementName == helperLineVm.RectangleName) ??
                     throw new InvalidOperationException("Logic error - unable to match a helper line with a rectangle.");

        int index = _rectangleSizes.IndexOf(sizeVm);
        var perspectiveVm = (PerspectiveRectangleViewModel)_perspectiveRectangles[index];
        bool result;
        switch(helperLineVm.Orientation)
        {
            case HelperLineOrientation.Vertical:
                result = perspectiveVm.RemoveVerticalHelperLine((double)helperLineVm.Coordinate);
                break;
            case HelperLineOrientation.Horizontal:
                result = perspectiveVm.RemoveHorizontalHelperLine((double)helperLineVm.Coordinate);
                break;
            default:
                throw new ArgumentOutOfRangeException(nameof(helperLineVm.Orientation));
        }

        // The list and the rectangles must agree. A line listed but absent from its rectangle
        // throws, and the list is left unchanged.
        if(!result)
        {
            throw new ArgumentException("Logic error - the rectangle does not contain a helper " +
                                        "line at the specified coordinate.", nameof(helperLineVm.Orientation));
        }

        _helperLines.Remove(helperLineVm);

        ImageCanvas.RefreshCanvas();
    }

    /// <summary>
    /// Any property of any size view model triggers this handler, so width and height edits both
    /// reach the limit and the canvas.
    /// </summary>
    private void SizeVmOnPropertyChanged(object? sender, PropertyChangedEventArgs e)
    {
        if(ImageCanvas == null)
        {
            throw new InvalidOperationException("Logic error - image canvas must be initialized.");
        }

        OnPropertyChanged(nameof(MaxHelperLineCoordinate));
        ImageCanvas.RefreshCanvas();
    }

    public override void Cleanup()
    {
        // Runs the base cleanup first, then empties the collections of this step.
        base.Cleanup();

        _perspectiveRectangles.Clear();
        _rectangleSizes.Clear();
        _rectangleOffsets.Clear();
        _helperLines.Clear();

        HasMultipleRectangles = false;
        HasOffsetSelection = false;
        RectangleNames = null;
        // Once the name is null, MaxHelperLineCoordinate returns 100 without looking up the
        // cleared sizes.
        SelectedRectangleName = null;
        HelperLineCoordinate = DefaultHelperLineCoordinate;
    }
}
