/*
 * Acts as the view model for a probe canvas. It owns thirteen probe overlay view models, one per
 * probe type, and sends copy, delete, reference-position, tracked-position and removal calls to
 * the overlay that matches each probe's ProbeTypeDto. Services, detectors and the coordinate
 * mapper arrive later through the Set and Update methods, which pass them on to the overlays, and
 * Cleanup clears most of them again. Display flags raise PropertyChanged, and several also publish
 * CameraOrImageSetupChanged through EventNotifier. SetCanvas must run before any probe visual
 * change, copy, delete or Cleanup, because those paths throw while there is no image canvas.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;
using System.Windows.Input;
using Privenex.Infrastructure;
using Privenex.Infrastructure.Notifications;
using MideNia.Common.Canvas.ViewModels.Overlays;
using MideNia.Common.Canvas.ViewModels.Overlays.Common;
using MideNia.Common.Canvas.ViewModels.Probes;
using MideNia.Common.Canvas.ViewModels.Probes.Common;
using Privenex.Application.Requests.Calibration.Dtos;
using Privenex.Application.Requests.Cameras.Commands;
using Privenex.Application.Requests.Cameras.Queries;
using Privenex.Application.Requests.Common.Services;
using Privenex.Application.Requests.Measurement.Dtos;
using Privenex.Application.Requests.Measurement.Queries;
using Privenex.Application.Requests.Methods.Dtos;
using Privenex.Application.Requests.Methods.Services;
using MideNia.Common.Canvas.Resources;
using Privenex.WpfUtils.Tasks;
using GalriNor.Types.Calibration;
using GalriNor.Types.Geometry;
using MediatR;
using Prism.Commands;
using Sentinel.Licensing;
using Utils.Logger;
using Utils.Wpf.Ui.Dialogs;
using WpfCanvas.Overlays.Markers.ViewModels;
using WpfCanvas.ProbeServices;
using MideNia.Common.Notifications;

namespace MideNia.Common.Canvas.ViewModels
{
    /// <inheritdoc cref="IProbesCanvasViewModel" />
    public class ProbesCanvasViewModel : IProbesCanvasViewModel
    {
        #region Fields

        /// <summary>
        /// Used for the anti-aliasing requests in this class; the same instance is also passed to
        /// the overlays that take a mediator when they are built.
        /// </summary>
        private readonly IMediator _mediator;
        /// <summary>
        /// Backing store for AlignmentGrids. The setter compares with Equals, so for list types
        /// that keep reference equality, a new list holding the same rectangles still counts as a
        /// change and publishes again.
        /// </summary>
        private IReadOnlyList<Rectangle2I>? _alignmentGrids;

        private bool _areSecondaryCamerasShown;
        private bool _arePointsMappedToFirstCamera;
        private bool _isAntiAliasingEnabled;
        private bool _isAlignmentGridVisible;
        private bool _isCoordinateSystemVisible;
        private bool _isMultipleProbeSelectionEnabled;
        /// <summary>
        /// Kept consistent with _isMultipleProbeSelectionEnabled by the two setters. After either
        /// setter runs, multiple selection and a non-None entry type are not both active.
        /// </summary>
        private ProbeTypeDto _entryProbeType;

        #endregion



        /// <summary>
        /// Initializes a new instance of the <see cref="ProbesCanvasViewModel"/> class.
        /// </summary>
        /// <param name="bendLineLayoutService">The bend line layout service.</param>
        /// <param name="transLineLayoutService">The trans line layout service.</param>
        /// <param name="crackProbeLayoutService">The crack probe layout service.</param>
        /// <param name="extremeLineLayoutService">The extreme line layout service.</param>
        /// <param name="rodLineLayoutService">The rod line layout service.</param>
        /// <param name="torsionLineLayoutService">The torsion line layout service.</param>
        /// <param name="dicAreaLayoutService">The DIC area layout service.</param>
        /// <param name="rosetteProbeLayoutService">The rosette probe layout service.</param>
        /// <param name="mediator">The mediator.</param>
        /// <param name="referenceProbeFactory">The reference probe factory.</param>
        /// <exception cref="System.ArgumentNullException"><paramref name="bendLineLayoutService"/> is null.</exception>
        /// <exception cref="System.ArgumentNullException"><paramref name="transLineLayoutService"/> is null.</exception>
        /// <exception cref="System.ArgumentNullException"><paramref name="crackProbeLayoutService"/> is null.</exception>
        /// <exception cref="System.ArgumentNullException"><paramref name="extremeLineLayoutService"/> is null.</exception>
        /// <exception cref="System.ArgumentNullException"><paramref name="rodLineLayoutService"/> is null.</exception>
        /// <exception cref="System.ArgumentNullException"><paramref name="torsionLineLayoutService"/> is null.</exception>
        /// <exception cref="System.ArgumentNullException"><paramref name="dicAreaLayoutService"/> is null.</exception>
        /// <exception cref="System.ArgumentNullException"><paramref name="mediator"/> is null.</exception>
        public ProbesCanvasViewModel(
            IBendLineLayoutService bendLineLayoutService,
            ITransLineLayoutService transLineLayoutService,
            ICrackProbeLayoutService crackProbeLayoutService,
            IExtremeLineLayoutService extremeLineLayoutService,
            IRodLineLayoutService rodLineLayoutService,
            ITorsionLineLayoutService torsionLineLayoutService,
            IDicAreaLayoutService dicAreaLayoutService,
            IRosetteProbeLayoutService rosetteProbeLayoutService,
            IMediator mediator,
            IReferenceProbeDtoFactory referenceProbeFactory)
        {
            // All the layout-service checks run before any overlay is built, so a null argument
            // stops construction before any overlay exists.
            if (bendLineLayoutService == null)
            {
                throw new ArgumentNullException(nameof(bendLineLayoutService));
            }
            if (transLineLayoutService == null)
            {
                throw new ArgumentNullException(nameof(transLineLayoutService));
            }
            if (crackProbeLayoutService == null)
            {
                throw new ArgumentNullException(nameof(crackProbeLayoutService));
            }
            if (extremeLineLayoutService == null)
            {
                throw new ArgumentNullException(nameof(extremeLineLayoutService));
            }
            if (rodLineLayoutService == null)
            {
                throw new ArgumentNullException(nameof(rodLineLayoutService));
            }
            if (torsionLineLayoutService == null)
            {
                throw new ArgumentNullException(nameof(torsionLineLayoutService));
            }
            if (dicAreaLayoutService == null)
            {
                throw new ArgumentNullException(nameof(dicAreaLayoutService));
            }
            // Stored here for the anti-aliasing requests; the overlays below that need a mediator
            // receive this same instance.
            _mediator = mediator ?? throw new ArgumentNullException(nameof(mediator));

            // Each overlay is created once here and never replaced, because the overlay properties
            // are get-only. OverlayViewModels and the event accessors rely on getting the same
            // instances every time.
            PointProbesOverlay = new PointsOverlayViewModel(referenceProbeFactory);
            AnchorPointProbesOverlay = new AnchorPointOverlayViewModel(referenceProbeFactory);
            LineProbesOverlay = new LinesOverlayViewModel(referenceProbeFactory);
            ExtremeLineProbesOverlay = new ExtremeLinesOverlayViewModel(mediator, extremeLineLayoutService, referenceProbeFactory);
            RodLineProbesOverlay = new RodLinesOverlayViewModel(mediator, rodLineLayoutService, referenceProbeFactory);
            TransLineProbesOverlay = new TransLinesOverlayViewModel(transLineLayoutService, referenceProbeFactory);
            CrackProbesOverlay = new CrackProbeOverlayViewModel(mediator, crackProbeLayoutService, referenceProbeFactory);
            BendLineProbesOverlay = new BendLinesOverlayViewModel(mediator, bendLineLayoutService, referenceProbeFactory);
            TorsionLineProbesOverlay = new TorsionLinesOverlayViewModel(torsionLineLayoutService, referenceProbeFactory);
            DicAreaProbesOverlay = new DicAreasOverlayViewModel(mediator, dicAreaLayoutService, referenceProbeFactory);
            NetProbesOverlay = new NetProbeOverlayViewModel(mediator, referenceProbeFactory);
            RosetteProbesOverlay = new RosetteProbeOverlayViewModel(rosetteProbeLayoutService, referenceProbeFactory);
            ValsaBexoolProbesOverlay = new ValsaBexoolOverlayViewModel(referenceProbeFactory);

            // Internals
            CoordinateLines = new ReadOnlyObservableCollection<ICoordinateSystemViewModel>(_coordinateLines);

            // Keeps AnyModalDialogOpen in step with dialog notifications so that IsCanvasHidden
            // updates; UpdateOverlayServices also seeds the same flag from the dialog service.
            EventNotifier.SubscribeUi<PossibleAirspaceProblemNotification>(ntx =>
            {
                AnyModalDialogOpen = ntx.AnyModalDialogOpen;
            });

            // State sync events
            foreach (var o in OverlayViewModels)
            {
                // A visual change to any probe in any overlay redraws the whole canvas through
                // OnProbeVisualPropertyChanged, which throws until SetCanvas has run.
                o.ProbeVisualPropertyChanged += OnProbeVisualPropertyChanged;
            }

            // Commands
            CopyProbeCommand = new DelegateCommand(
                    OnCopyProbe,
                    () => SelectedMarkerViewModel != null && !(SelectedMarkerViewModel is AnchorPointProbeViewModel) &&
                        !AreSecondaryCamerasShown && IsProbeAdditionOrDeletionSupported)
                .ObservesProperty(() => SelectedMarkerViewModel)
                .ObservesProperty(() => AreSecondaryCamerasShown)
                .ObservesProperty(() => IsProbeAdditionOrDeletionSupported);

            // Unlike copy, deletion takes the probe as the command parameter, so CanExecute tests
            // that parameter rather than SelectedMarkerViewModel, and anchor points are allowed.
            // ObservesProperty re-queries CanExecute whenever the observed properties raise
            // PropertyChanged, so their setters must keep raising it.
            DeleteProbeCommand = new DelegateCommand<IProbeViewModel>(
                    DeleteProbe,
                    (probeVm) => probeVm != null && !AreSecondaryCamerasShown && IsProbeAdditionOrDeletionSupported)
                .ObservesProperty(() => AreSecondaryCamerasShown)
                .ObservesProperty(() => IsProbeAdditionOrDeletionSupported);
        }

        /// <summary>
        /// Static logger that receives warnings about probes of unknown type and is handed to
        /// WithLogger for the anti-aliasing request that is not awaited.
        /// </summary>
        private static readonly ILogger Log = LogManager.GetLogger(typeof(ProbesCanvasViewModel));

        /// <summary>
        /// Starts true, so both probe commands can execute until a caller turns it off.
        /// </summary>
        private bool _isProbeAdditionOrDeletionSupported = true;

        /// <inheritdoc />
        public bool IsCanvasHidden => AnyModalDialogOpen || ImagesFailedToLoad;

        /// <inheritdoc />
        public bool IsProbeAdditionOrDeletionSupported
        {
            get => _isProbeAdditionOrDeletionSupported;
            set
            {
                if (_isProbeAdditionOrDeletionSupported == value)
                {
                    return;
                }

                _isProbeAdditionOrDeletionSupported = value;
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// Every status other than Ok counts as a load failure, so ImagesFailedToLoad and
        /// IsCanvasHidden follow this field.
        /// </summary>
        private ImageLoadStatus imageLoadStatus;

        /// <inheritdoc />
        public bool ImagesFailedToLoad => ImageLoadStatus != ImageLoadStatus.Ok;

        /// <inheritdoc />
        public ImageLoadStatus ImageLoadStatus
        {
            get => imageLoadStatus;
            set
            {
                if (imageLoadStatus == value)
                {
                    return;
                }

                imageLoadStatus = value;
                // The derived properties have no setters of their own, so their change
                // notifications are raised here, before the notification for the property itself.
                OnPropertyChanged(nameof(ImagesFailedToLoad));
                OnPropertyChanged(nameof(IsCanvasHidden));
                // ImageLoadInfoString maps Missing and Corrupt to resource strings and every other
                // status, Ok included, to an empty string, so it changes together with the status.
                OnPropertyChanged(nameof(ImageLoadInfoString));
                OnPropertyChanged();
            }
        }

        /// <inheritdoc />
        public string ImageLoadInfoString =>
            ImageLoadStatus switch
            {
                ImageLoadStatus.Missing => Strings.ImageFilesMissing,
                ImageLoadStatus.Corrupt => Strings.ImageFilesCorrupt,
                _ => string.Empty,
            };

        private bool hasPairedCameras;

        /// <inheritdoc />
        public bool HasPairedCameras
        {
            get => hasPairedCameras;
            set
            {
                if (hasPairedCameras == value)
                {
                    return;
                }

                hasPairedCameras = value;
                OnPropertyChanged();
            }
        }

        /// <inheritdoc />
        public bool AreSecondaryCamerasShown
        {
            get => _areSecondaryCamerasShown;
            set
            {
                if (_areSecondaryCamerasShown == value)
                {
                    return;
                }

                _areSecondaryCamerasShown = value;
                OnPropertyChanged();

                // Showing secondary cameras cancels any pending probe entry by resetting
                // EntryProbeType. The copy and delete commands are also disabled while this flag
                // is true.
                if (_areSecondaryCamerasShown)
                {
                    EntryProbeType = ProbeTypeDto.None;
                }
                else
                {
                    // Propagate latest grid settings
                    OnPropertyChanged(nameof(AlignmentGrids));
                }

                // Published on every real change in either direction, after the local
                // notifications, when the field already holds the new value.
                EventNotifier.Publish(new CameraOrImageSetupChanged());
            }
        }

        private bool isWorldMappingWarningVisible;

        /// <inheritdoc />
        public bool IsWorldMappingWarningVisible
        {
            get => isWorldMappingWarningVisible;
            set
            {
                if (isWorldMappingWarningVisible == value)
                {
                    return;
                }

                isWorldMappingWarningVisible = value;
                OnPropertyChanged();
            }
        }

        private bool hasMultiCameraPointMapping;

        /// <inheritdoc />
        public bool HasMultiCameraPointMapping
        {
            get => hasMultiCameraPointMapping;
            set
            {
                if (hasMultiCameraPointMapping == value)
                {
                    return;
                }

                hasMultiCameraPointMapping = value;
                OnPropertyChanged();
            }
        }

        /// <inheritdoc />
        public bool ArePointsMappedToFirstCamera
        {
            get => _arePointsMappedToFirstCamera;
            set
            {
                if (_arePointsMappedToFirstCamera == value)
                {
                    return;
                }

                _arePointsMappedToFirstCamera = value;
                OnPropertyChanged();

                // Mapping points to the first camera counts as a camera setup change, so listeners
                // are told after the property notification.
                EventNotifier.Publish(new CameraOrImageSetupChanged());
            }
        }

        private bool anyModalDialogOpen;

        /// <inheritdoc />
        private bool AnyModalDialogOpen
        {
            get => anyModalDialogOpen;
            set
            {
                if (anyModalDialogOpen == value)
                {
                    return;
                }

                anyModalDialogOpen = value;
                // IsCanvasHidden reads this flag, so its change is raised here as well; an open
                // modal dialog hides the canvas even when the images loaded.
                OnPropertyChanged(nameof(IsCanvasHidden));
                OnPropertyChanged();
            }
        }

        /// <inheritdoc />
        public PointsOverlayViewModel PointProbesOverlay { get; }

        /// <inheritdoc />
        public AnchorPointOverlayViewModel AnchorPointProbesOverlay { get; }

        /// <inheritdoc />
        public LinesOverlayViewModel LineProbesOverlay { get; }

        /// <inheritdoc />
        public ExtremeLinesOverlayViewModel ExtremeLineProbesOverlay { get; }

        /// <inheritdoc />
        public RodLinesOverlayViewModel RodLineProbesOverlay { get; }

        /// <inheritdoc />
        public TransLinesOverlayViewModel TransLineProbesOverlay { get; }

        /// <inheritdoc />
        public BendLinesOverlayViewModel BendLineProbesOverlay { get; }

        /// <inheritdoc />
        public CrackProbeOverlayViewModel CrackProbesOverlay { get; }

        /// <inheritdoc />
        public TorsionLinesOverlayViewModel TorsionLineProbesOverlay { get; }

        /// <inheritdoc />
        public DicAreasOverlayViewModel DicAreaProbesOverlay { get; }

        /// <inheritdoc />
        public NetProbeOverlayViewModel NetProbesOverlay { get; }

        /// <inheritdoc />
        public RosetteProbeOverlayViewModel RosetteProbesOverlay { get; }

        /// <inheritdoc />
        public ValsaBexoolOverlayViewModel ValsaBexoolProbesOverlay { get; }

        /// <summary>
        /// Set only through UpdateCoordinatesMapper and null until then; CreateReferenceDto refuses
        /// to run while it is null.
        /// </summary>
        private IDisplayCoordinatesMapper? mapper;

        /// <inheritdoc />
        public IDisplayCoordinatesMapper? Mapper
        {
            get => mapper;
            private set
            {
                if (Equals(mapper, value))
                {
                    return;
                }

                mapper = value;
                // IsCoordinateSystemUnlockVisible reads Mapper.Is3D, so replacing the mapper can
                // change that property without its own setter running.
                OnPropertyChanged(nameof(IsCoordinateSystemUnlockVisible));
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// Builds a new array on each access, but always from the same thirteen get-only overlays.
        /// Every loop over it, including the event add and remove accessors, therefore reaches the
        /// same instances in the same order.
        /// </summary>
        private IEnumerable<IProbesOverlayViewModel> OverlayViewModels => new IProbesOverlayViewModel[]
        {
            PointProbesOverlay,
            AnchorPointProbesOverlay,
            LineProbesOverlay,
            ExtremeLineProbesOverlay,
            RodLineProbesOverlay,
            TransLineProbesOverlay,
            CrackProbesOverlay,
            BendLineProbesOverlay,
            TorsionLineProbesOverlay,
            DicAreaProbesOverlay,
            NetProbesOverlay,
            RosetteProbesOverlay,
            ValsaBexoolProbesOverlay
        };

        /// <inheritdoc />
        public IEnumerable<IProbeViewModel> GetAllProbes()
        {
            // The overlays are only enumerated when the result is iterated, and the probes come
            // out grouped by overlay in OverlayViewModels order.
            return OverlayViewModels.SelectMany(o => o.GetGenericProbes());
        }

        /// <summary>
        /// Mutable store behind CoordinateLines. Only UpdateCoordinateSystem changes it, and the
        /// read-only wrapper passes its collection-change events on to bindings.
        /// </summary>
        private readonly ObservableCollection<ICoordinateSystemViewModel> _coordinateLines = new ObservableCollection<ICoordinateSystemViewModel>();

        /// <inheritdoc />
        public ReadOnlyObservableCollection<ICoordinateSystemViewModel> CoordinateLines { get; }

        private bool isRecording;

        /// <inheritdoc />
        public bool IsRecording
        {
            get => isRecording;
            set
            {
                if (isRecording == value)
                {
                    return;
                }

                isRecording = value;
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// The private setter leaves availability to UpdateAntiAliasingStateFromDomainAsync, which
        /// takes it from the camera query.
        /// </summary>
        private bool isAntiAliasingAvailable;

        /// <inheritdoc />
        public bool IsAntiAliasingAvailable
        {
            get => isAntiAliasingAvailable;
            private set
            {
                if (isAntiAliasingAvailable == value)
                {
                    return;
                }

                isAntiAliasingAvailable = value;
                OnPropertyChanged();
            }
        }

        /// <inheritdoc />
        public bool IsAntiAliasingEnabled
        {
            get => _isAntiAliasingEnabled;
            set
            {
                if (_isAntiAliasingEnabled == value)
                {
                    return;
                }

                _isAntiAliasingEnabled = value;
                OnPropertyChanged();

                // The camera request is started without awaiting, so the setter returns at once;
                // the returned task is handed to WithLogger with this class's logger.
                _mediator.Send(new SetCameraAntiAliasing(value)).WithLogger(Log);

                EventNotifier.Publish(new CameraOrImageSetupChanged());
            }
        }

        private bool isAlignmentGridAvailable;

        /// <inheritdoc />
        public bool IsAlignmentGridAvailable
        {
            get => isAlignmentGridAvailable;
            set
            {
                if (isAlignmentGridAvailable == value)
                {
                    return;
                }

                isAlignmentGridAvailable = value;
                OnPropertyChanged();
            }
        }

        /// <inheritdoc />
        public bool IsAlignmentGridVisible
        {
            get => _isAlignmentGridVisible;
            set
            {
                if (_isAlignmentGridVisible == value)
                {
                    return;
                }

                _isAlignmentGridVisible = value;
                OnPropertyChanged();

                EventNotifier.Publish(new CameraOrImageSetupChanged());
            }
        }

        /// <inheritdoc />
        public IReadOnlyList<Rectangle2I>? AlignmentGrids
        {
            get => _alignmentGrids;
            set
            {
                if (Equals(_alignmentGrids, value))
                {
                    return;
                }

                _alignmentGrids = value;
                OnPropertyChanged();

                // Any replacement list, null included, publishes a setup change. When secondary
                // cameras are hidden again, the AreSecondaryCamerasShown setter raises this
                // property's change without a new value.
                EventNotifier.Publish(new CameraOrImageSetupChanged());
            }
        }

        private bool isBrightnessIndicatorButtonVisible;

        /// <inheritdoc />
        public bool IsBrightnessIndicatorButtonVisible
        {
            get => isBrightnessIndicatorButtonVisible;
            set
            {
                if (isBrightnessIndicatorButtonVisible == value)
                {
                    return;
                }

                isBrightnessIndicatorButtonVisible = value;
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// Starts true, so the brightness indicator counts as available until a caller clears it.
        /// </summary>
        private bool isBrightnessIndicatorAvailable = true;

        /// <inheritdoc />
        public bool IsBrightnessIndicatorAvailable
        {
            get => isBrightnessIndicatorAvailable;
            set
            {
                if (isBrightnessIndicatorAvailable == value)
                {
                    return;
                }

                isBrightnessIndicatorAvailable = value;
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// The private setter lets only UpdateCoordinateSystem decide this, from whether any
        /// coordinate line was built, which keeps it in step with _coordinateLines.
        /// </summary>
        private bool isCoordinateSystemAvailable;

        /// <inheritdoc />
        public bool IsCoordinateSystemAvailable
        {
            get => isCoordinateSystemAvailable;
            private set
            {
                if (isCoordinateSystemAvailable == value)
                {
                    return;
                }

                isCoordinateSystemAvailable = value;
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// The caller-controlled half of IsCoordinateSystemUnlockVisible; Cleanup restores it to
        /// true.
        /// </summary>
        private bool _isCoordinateSystemUnlockVisible = true;

        /// <inheritdoc />
        public bool IsCoordinateSystemUnlockVisible
        {
            // Visible only when the caller allows it and a mapper is set that reports Is3D false.
            // A null Mapper fails the property pattern, so before UpdateCoordinatesMapper this
            // reads false even though the field is true.
            get => _isCoordinateSystemUnlockVisible && Mapper is { Is3D: false };
            set
            {
                if (_isCoordinateSystemUnlockVisible == value)
                {
                    return;
                }

                _isCoordinateSystemUnlockVisible = value;
                // The setter compares and stores only the caller flag, so the change is raised
                // whenever the field changes, even if the getter still returns false because of
                // the mapper.
                OnPropertyChanged();
            }
        }

        private bool isCoordinateSystemUnlockAvailable;

        /// <inheritdoc />
        public bool IsCoordinateSystemUnlockAvailable
        {
            get => isCoordinateSystemUnlockAvailable;
            set
            {
                if (isCoordinateSystemUnlockAvailable == value)
                {
                    return;
                }

                isCoordinateSystemUnlockAvailable = value;
                OnPropertyChanged();
            }
        }

        /// <inheritdoc />
        public bool IsCoordinateSystemVisible
        {
            get => _isCoordinateSystemVisible;
            set
            {
                if (_isCoordinateSystemVisible == value)
                {
                    return;
                }

                _isCoordinateSystemVisible = value;
                OnPropertyChanged();

                EventNotifier.Publish(new CameraOrImageSetupChanged());
            }
        }

        /// <summary>
        /// Starts at 1. Any int is stored as given and then published as a setup change.
        /// </summary>
        private int _lineWidthMultiplier = 1;

        /// <inheritdoc />
        public int LineWidthMultiplier
        {
            get => _lineWidthMultiplier;
            set
            {
                if (_lineWidthMultiplier == value)
                {
                    return;
                }

                _lineWidthMultiplier = value;
                OnPropertyChanged();

                EventNotifier.Publish(new CameraOrImageSetupChanged());
            }
        }

        private bool isMultipleProbeSelectionShown;

        /// <inheritdoc />
        public bool IsMultipleProbeSelectionShown
        {
            get => isMultipleProbeSelectionShown;
            set
            {
                if (isMultipleProbeSelectionShown == value)
                {
                    return;
                }

                isMultipleProbeSelectionShown = value;
                OnPropertyChanged();
            }
        }

        /// <inheritdoc />
        public bool IsMultipleProbeSelectionEnabled
        {
            get => _isMultipleProbeSelectionEnabled;
            set
            {
                if (_isMultipleProbeSelectionEnabled == value)
                {
                    return;
                }

                _isMultipleProbeSelectionEnabled = value;
                OnPropertyChanged();

                // Turning multiple selection on or off always cancels probe entry; if
                // EntryProbeType is already None, the nested setter returns early.
                EntryProbeType = ProbeTypeDto.None;
            }
        }

        private IProbeViewModel? selectedMarkerViewModel;

        /// <inheritdoc />
        public IProbeViewModel? SelectedMarkerViewModel
        {
            get => selectedMarkerViewModel;
            set
            {
                if (Equals(selectedMarkerViewModel, value))
                {
                    return;
                }

                selectedMarkerViewModel = value;
                // CopyProbeCommand observes this property, so each change re-queries whether
                // copying is possible.
                OnPropertyChanged();
            }
        }

        /// <inheritdoc />
        public ProbeTypeDto EntryProbeType
        {
            get => _entryProbeType;
            set
            {
                if (_entryProbeType == value)
                {
                    return;
                }

                // Multiple selection is switched off before the new type is stored, because
                // switching it off resets EntryProbeType to None. Storing first would let that
                // nested reset overwrite the chosen type. Example: entry None, multiple selection
                // on, set Line: multiple selection goes off, the nested reset finds None equal and
                // returns, then Line is stored.
                if (value != ProbeTypeDto.None)
                {
                    IsMultipleProbeSelectionEnabled = false;
                }

                _entryProbeType = value;
                OnPropertyChanged();
            }
        }

        /// <inheritdoc />
        public ICommand CopyProbeCommand { get; }

        /// <inheritdoc />
        public DelegateCommand<IProbeViewModel> DeleteProbeCommand { get; }

        /// <summary>
        /// Supplied by the caller. OnCopyProbe requires it to be set and executable for the current
        /// selection, and runs it after the copy has become the selection.
        /// </summary>
        private DelegateCommand<IProbeViewModel>? updateProbePositionCommand;

        /// <inheritdoc />
        public DelegateCommand<IProbeViewModel>? UpdateProbePositionCommand
        {
            get => updateProbePositionCommand;
            set
            {
                if (Equals(updateProbePositionCommand, value))
                {
                    return;
                }

                updateProbePositionCommand = value;
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// Supplied by the caller like UpdateProbePositionCommand; this class only stores it and
        /// raises the change.
        /// </summary>
        private DelegateCommand<ICoordinateSystemViewModel>? updateCoordinateSystemCommand;

        /// <inheritdoc />
        public DelegateCommand<ICoordinateSystemViewModel>? UpdateCoordinateSystemCommand
        {
            get => updateCoordinateSystemCommand;
            set
            {
                if (Equals(updateCoordinateSystemCommand, value))
                {
                    return;
                }

                updateCoordinateSystemCommand = value;
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// Set only through SetCanvas and null until then; each canvas-dependent method throws
        /// InvalidOperationException while it is null.
        /// </summary>
        private IVideoRecorderCanvasView? imageCanvas;

        /// <inheritdoc />
        public IVideoRecorderCanvasView? ImageCanvas
        {
            get => imageCanvas;
            private set
            {
                if (Equals(imageCanvas, value))
                {
                    return;
                }

                imageCanvas = value;
                OnPropertyChanged();
            }
        }

        #region Public Methods

        /// <inheritdoc />
        public void SetCanvas(IVideoRecorderCanvasView imageCanvas)
        {
            // Null is rejected, and the private setter is only used here, so once set, ImageCanvas
            // stays non-null.
            ImageCanvas = imageCanvas ?? throw new ArgumentNullException(nameof(imageCanvas));
        }

        /// <inheritdoc />
        public void SetScaleDecimalPlaces(int decimalPlaces)
        {
            // Only these five overlays take a decimal place count; the other overlays are not
            // touched.
            BendLineProbesOverlay.DecimalPlaces = decimalPlaces;
            ExtremeLineProbesOverlay.DecimalPlaces = decimalPlaces;
            RodLineProbesOverlay.DecimalPlaces = decimalPlaces;
            DicAreaProbesOverlay.DecimalPlaces = decimalPlaces;
            NetProbesOverlay.DecimalPlaces = decimalPlaces;
        }

        /// <inheritdoc />
        public void SetEdgeDetector(ITransLineDetectionService edgeDetector)
        {
            // Overload resolution on the parameter type picks the overlay: trans-line detectors go
            // to the trans line overlay, and crack detectors, through the next overload, go to the
            // crack overlay.
            TransLineProbesOverlay.EdgeDetector = edgeDetector;
        }

        /// <inheritdoc />
        public void SetEdgeDetector(ICrackProbeDetectionService edgeDetector)
        {
            CrackProbesOverlay.EdgeDetector = edgeDetector;
        }

        /// <inheritdoc />
        public void SetMeshDetector(IMeshDetectionService meshDetector)
        {
            DicAreaProbesOverlay.MeshDetector = meshDetector;
        }

        /// <inheritdoc />
        public void SetTorsionLineDetector(ISampleEdgeDetectionService sampleEdgeDetector)
        {
            TorsionLineProbesOverlay.SampleEdgeDetector = sampleEdgeDetector;
        }

        /// <inheritdoc />
        public void SetValsaBexoolEstimationService(IValsaBexoolEstimationService estimationService)
        {
            ValsaBexoolProbesOverlay.EstimationService = estimationService;
        }

        /// <inheritdoc />
        public void SetValueConverterService(IMethodValueConverterService valueConverterService)
        {
            // Seven overlays take the converter. The point, anchor point, DIC area, net, rosette
            // and ValsaBexool overlays are not given one here.
            LineProbesOverlay.ValueConverterService = valueConverterService;
            ExtremeLineProbesOverlay.ValueConverterService = valueConverterService;
            RodLineProbesOverlay.ValueConverterService = valueConverterService;
            TransLineProbesOverlay.ValueConverterService = valueConverterService;
            BendLineProbesOverlay.ValueConverterService = valueConverterService;
            TorsionLineProbesOverlay.ValueConverterService = valueConverterService;
            CrackProbesOverlay.ValueConverterService = valueConverterService;
        }

        /// <inheritdoc />
        public void SetSpecimenThicknessOrDiameter(decimal? specimenThickness, decimal? specimenDiameter)
        {
            // Example: thickness 2.5 and diameter 10 give the trans line overlay 10 and the
            // torsion overlay 2.5; with thickness null, both get 10. The trans line overlay never
            // receives the thickness.
            TransLineProbesOverlay.SpecimenDiameter = specimenDiameter;
            TorsionLineProbesOverlay.SpecimenThicknessOrDiameter = specimenThickness ?? specimenDiameter;
        }

        /// <inheritdoc />
        public async Task UpdateAntiAliasingStateFromDomainAsync(string methodId)
        {
            // ConfigureAwait(true) resumes on the captured context, so the property notifications
            // below are raised where the call started.
            IsAntiAliasingAvailable = await _mediator.Send(new IsCameraAntiAliasingSupported()).ConfigureAwait(true);
            // When anti-aliasing is unsupported, the stored enabled flag is left as it was and no
            // method setup is fetched.
            if (IsAntiAliasingAvailable)
            {
                MethodCameraSetupDto? setup = await _mediator.Send(new GetOpenMethodCameraSetup(methodId)).ConfigureAwait(true);
                // Writes the field, not the property, so loading the stored setup neither sends
                // SetCameraAntiAliasing back to the camera nor publishes
                // CameraOrImageSetupChanged. A null setup counts as disabled.
                _isAntiAliasingEnabled = setup is { IsAntiAliasingEnabled: true };
                OnPropertyChanged(nameof(IsAntiAliasingEnabled));
            }
        }

        /// <inheritdoc />
        public void UpdateCoordinateSystem(IReadOnlyList<CoordinateSystemPointsDto> grids)
        {
            // Rebuilds from scratch, so all previous lines are dropped, even when grids is empty.
            _coordinateLines.Clear();

            for (var i = 0; i < grids.Count; i++)
            {
                // Null entries are skipped, but i still counts them, so each view model keeps its
                // position in the input. For [a, null, b], two lines are made, with indices 0 and
                // 2.
                CoordinateSystemPointsDto? grid = grids[i];
                if (grid != null)
                {
                    _coordinateLines.Add(new CoordinateSystemViewModel(grid, i));
                }
            }

            // With no lines, the coordinate system is also hidden, which publishes a setup change
            // if it was visible.
            IsCoordinateSystemAvailable = _coordinateLines.Count > 0;
            if (!IsCoordinateSystemAvailable)
            {
                IsCoordinateSystemVisible = false;
            }
        }

        /// <inheritdoc />
        public void UpdateCoordinatesMapper(IDisplayCoordinatesMapper mapper)
        {
            // Null is rejected here. Cleanup later clears each overlay's mapper but leaves Mapper
            // itself set.
            Mapper = mapper ?? throw new ArgumentNullException(nameof(mapper));

            foreach (IProbesOverlayViewModel o in OverlayViewModels)
            {
                o.CoordinatesMapper = mapper;
            }
        }

        /// <inheritdoc />
        public void UpdateOverlayServices(ILicenseManager licenseManager, IProbeInfoProvider probeInfoProvider,
            IDialogService dialogService, IShapeDetectionService shapeDetector, bool isApiDeviceRunning,
            CirclePairDetectionOptionsDto circlePairDetectionOptionsDto, SpecimenAiDetectionOptionsDto specimenAiDetectionOptionsDto)
        {
            // Every reference argument is checked before any overlay is touched, so a null
            // argument leaves all overlays with their previous services.
            if (licenseManager == null)
            {
                throw new ArgumentNullException(nameof(licenseManager));
            }
            if (probeInfoProvider == null) 
            {
                throw new ArgumentNullException(nameof(probeInfoProvider));
            }
            if (dialogService == null)
            {
                throw new ArgumentNullException(nameof(dialogService));
            }
            if (shapeDetector == null)
            {
                throw new ArgumentNullException(nameof(shapeDetector));
            } 
            if (circlePairDetectionOptionsDto == null)
            {
                throw new ArgumentNullException(nameof(circlePairDetectionOptionsDto));
            }
            if (specimenAiDetectionOptionsDto == null)
            {
                throw new ArgumentNullException(nameof(specimenAiDetectionOptionsDto));
            }

            // Every overlay gets the same instances. Cleanup later clears the dialog service,
            // license manager, probe info provider and shape detector, but not the API flag or the
            // two option DTOs.
            foreach (IProbesOverlayViewModel o in OverlayViewModels)
            {
                o.LicenseManager = licenseManager;
                o.ProbeInfoProvider = probeInfoProvider;
                o.DialogService = dialogService;
                o.ShapeDetector = shapeDetector;
                o.IsApiDeviceRunning = isApiDeviceRunning;
                o.CirclePairDetectionOptionsDto = circlePairDetectionOptionsDto;
                o.SpecimenAiDetectionOptionsDto = specimenAiDetectionOptionsDto;
            }

            // note: it would be better to use mediator or aggr. event, but we don't have those
            AnyModalDialogOpen = dialogService.IsDialogOpen;
        }

        #endregion

        #region Canvas Events

        /// <summary>
        /// Handler for every overlay's ProbeVisualPropertyChanged; a redraw request before
        /// SetCanvas is treated as a call-order error and throws.
        /// </summary>
        private void OnProbeVisualPropertyChanged(object? sender, EventArgs eventArgs)
        {
            if (ImageCanvas == null)
            {
                throw new InvalidOperationException("Logic error - image canvas must be initialized.");
            }

            ImageCanvas.RefreshCanvas();
        }

        #endregion

        #region Commands

        /// <summary>
        /// Target of CopyProbeCommand, whose CanExecute already rules out anchor points, shown
        /// secondary cameras and disabled probe addition; the checks below also apply when the
        /// method runs without that check.
        /// </summary>
        private void OnCopyProbe()
        {
            if (ImageCanvas == null)
            {
                throw new InvalidOperationException("Logic error - image canvas must be initialized.");
            }

            // The position command must exist and accept the current selection before any copy is
            // made, so a copy is never created without the position update that follows it.
            if (UpdateProbePositionCommand == null || !UpdateProbePositionCommand.CanExecute(SelectedMarkerViewModel))
            {
                throw new InvalidOperationException("Logic error - update position command is not provided.");
            }

            var probe = SelectedMarkerViewModel;
            // With nothing selected there is nothing to copy; this return comes after the canvas
            // check, so a missing canvas still throws even with no selection.
            if (probe == null)
            {
                return;
            }

            // The overlay is chosen by probe.Type, not by the probe's class. Its copy becomes the
            // selection, which also re-queries CopyProbeCommand.
            switch (probe.Type)
            {
                case ProbeTypeDto.TorsionLine:
                    SelectedMarkerViewModel = TorsionLineProbesOverlay.CopyProbe(probe);
                    break;
                case ProbeTypeDto.BendLine:
                    SelectedMarkerViewModel = BendLineProbesOverlay.CopyProbe(probe);
                    break;
                case ProbeTypeDto.TransLine:
                    SelectedMarkerViewModel = TransLineProbesOverlay.CopyProbe(probe);
                    break;
                case ProbeTypeDto.CrackProbe:
                    SelectedMarkerViewModel = CrackProbesOverlay.CopyProbe(probe);
                    break;
                case ProbeTypeDto.ExtremeLine:
                    SelectedMarkerViewModel = ExtremeLineProbesOverlay.CopyProbe(probe);
                    break;
                case ProbeTypeDto.RodLine:
                    SelectedMarkerViewModel = RodLineProbesOverlay.CopyProbe(probe);
                    break;
                case ProbeTypeDto.Line:
                    SelectedMarkerViewModel = LineProbesOverlay.CopyProbe(probe);
                    break;
                case ProbeTypeDto.AnchorPoint:
                    // Anchor points cannot be copied; CopyProbeCommand's CanExecute rejects them
                    // as well.
                    throw new InvalidOperationException($"Probe type does not support the copy feature: {probe}");
                case ProbeTypeDto.Point:
                    SelectedMarkerViewModel = PointProbesOverlay.CopyProbe(probe);
                    break;
                case ProbeTypeDto.DicArea:
                    SelectedMarkerViewModel = DicAreaProbesOverlay.CopyProbe(probe);
                    break;
                case ProbeTypeDto.Net:
                    SelectedMarkerViewModel = NetProbesOverlay.CopyProbe(probe);
                    break;
                case ProbeTypeDto.Rosette:
                    SelectedMarkerViewModel = RosetteProbesOverlay.CopyProbe(probe);
                    break;
                case ProbeTypeDto.ValsaBexool:
                    SelectedMarkerViewModel = ValsaBexoolProbesOverlay.CopyProbe(probe);
                    break;
                case ProbeTypeDto.None:
                    // Just to make sure there is no oversight, this is an error
                    throw new InvalidOperationException($"Probe type not initialized: {probe}");
                default:
                    // Just to make sure there is no oversight, this is warning only (because it can be probe from external source).
                    Log.Warn("Unknown probe to copy: " + probe);
                    break;
            }

            // Runs after each case that does not throw, including an unknown type, where the
            // selection is unchanged; the canvas is then redrawn once.
            UpdateProbePositionCommand.Execute(null);
            ImageCanvas.RefreshCanvas();
        }

        /// <inheritdoc />
        public void DeleteProbe(IProbeViewModel probe)
        {
            // Public as well as the command target: the command's CanExecute blocks null, and
            // direct callers get ArgumentNullException.
            if (probe == null)
            {
                throw new ArgumentNullException(nameof(probe));
            }

            if (ImageCanvas == null)
            {
                throw new InvalidOperationException("Logic error - image canvas must be initialized.");
            }

            // Dispatch is by probe.Type, so a probe must report the type of the overlay that holds
            // it for removal to reach the right collection.
            switch (probe.Type)
            {
                case ProbeTypeDto.TorsionLine:
                    TorsionLineProbesOverlay.RemoveProbe(probe);
                    break;
                case ProbeTypeDto.BendLine:
                    BendLineProbesOverlay.RemoveProbe(probe);
                    break;
                case ProbeTypeDto.TransLine:
                    TransLineProbesOverlay.RemoveProbe(probe);
                    break;
                case ProbeTypeDto.CrackProbe:
                    CrackProbesOverlay.RemoveProbe(probe);
                    break;
                case ProbeTypeDto.ExtremeLine:
                    ExtremeLineProbesOverlay.RemoveProbe(probe);
                    break;
                case ProbeTypeDto.RodLine:
                    RodLineProbesOverlay.RemoveProbe(probe);
                    break;
                case ProbeTypeDto.Line:
                    LineProbesOverlay.RemoveProbe(probe);
                    break;
                case ProbeTypeDto.AnchorPoint:
                    AnchorPointProbesOverlay.RemoveProbe(probe);
                    break;
                case ProbeTypeDto.Point:
                    PointProbesOverlay.RemoveProbe(probe);
                    break;
                case ProbeTypeDto.DicArea:
                    DicAreaProbesOverlay.RemoveProbe(probe);
                    break;
                case ProbeTypeDto.Net:
                    NetProbesOverlay.RemoveProbe(probe);
                    break;
                case ProbeTypeDto.Rosette:
                    RosetteProbesOverlay.RemoveProbe(probe);
                    break;
                case ProbeTypeDto.ValsaBexool:
                    ValsaBexoolProbesOverlay.RemoveProbe(probe);
                    break;
                case ProbeTypeDto.None:
                    // Just to make sure there is no oversight, this is an error
                    throw new InvalidOperationException($"Probe type not initialized: {probe}");
                default:
                    // Just to make sure there is no oversight, this is warning only (because it can be probe from external source).
                    Log.Warn("Unknown probe to delete: " + probe);
                    break;
            }

            // The selection is cleared even when the deleted probe was not the selected one, and
            // also for an unknown type that removed nothing.
            SelectedMarkerViewModel = null;
            ImageCanvas.RefreshCanvas();
        }

        /// <inheritdoc />
        public void SetReferencePositionsFrom(ReferenceProbeDto probe, bool entireProbe)
        {
            if (probe == null)
            {
                throw new ArgumentNullException(nameof(probe));
            }

            // Each cast follows probe.Type, so a DTO whose runtime class does not match its Type
            // throws InvalidCastException; entireProbe is passed on unchanged.
            switch (probe.Type)
            {
                case ProbeTypeDto.TorsionLine:
                    TorsionLineProbesOverlay.SetReferencePositionsFrom((ReferenceTorsionLineProbeDto)probe, entireProbe);
                    break;
                case ProbeTypeDto.BendLine:
                    BendLineProbesOverlay.SetReferencePositionsFrom((ReferenceBendLineProbeDto)probe, entireProbe);
                    break;
                case ProbeTypeDto.TransLine:
                    TransLineProbesOverlay.SetReferencePositionsFrom((ReferenceTransLineProbeDto)probe, entireProbe);
                    break;
                case ProbeTypeDto.CrackProbe:
                    CrackProbesOverlay.SetReferencePositionsFrom((ReferenceCrackProbeDto)probe, entireProbe);
                    break;
                case ProbeTypeDto.ExtremeLine:
                    ExtremeLineProbesOverlay.SetReferencePositionsFrom((ReferenceExtremeLineProbeDto)probe, entireProbe);
                    break;
                case ProbeTypeDto.RodLine:
                    RodLineProbesOverlay.SetReferencePositionsFrom((ReferenceRodLineProbeDto)probe, entireProbe);
                    break;
                case ProbeTypeDto.Line:
                    LineProbesOverlay.SetReferencePositionsFrom((ReferenceLineProbeDto)probe, entireProbe);
                    break;
                case ProbeTypeDto.AnchorPoint:
                    AnchorPointProbesOverlay.SetReferencePositionsFrom((ReferenceAnchorPointProbeDto)probe, entireProbe);
                    break;
                case ProbeTypeDto.Point:
                    PointProbesOverlay.SetReferencePositionsFrom((ReferencePointProbeDto)probe, entireProbe);
                    break;
                case ProbeTypeDto.DicArea:
                    DicAreaProbesOverlay.SetReferencePositionsFrom((ReferenceDicAreaProbeDto)probe, entireProbe);
                    break;
                case ProbeTypeDto.Net:
                    NetProbesOverlay.SetReferencePositionsFrom((ReferenceNetProbeDto)probe, entireProbe);
                    break;
                case ProbeTypeDto.Rosette:
                    RosetteProbesOverlay.SetReferencePositionsFrom((ReferenceRosetteProbeDto)probe, entireProbe);
                    break;
                case ProbeTypeDto.ValsaBexool:
                    ValsaBexoolProbesOverlay.SetReferencePositionsFrom((ReferenceValsaBexoolProbeDto)probe, entireProbe);
                    break;
                case ProbeTypeDto.None:
                    // Just to make sure there is no oversight, this is an error
                    throw new InvalidOperationException($"Probe type not initialized: {probe}");
                default:
                    // Just to make sure there is no oversight, this is warning only (because it can be probe from external source).
                    Log.Warn("Unknown probe to update: " + probe.Id);
                    break;
            }
        }

        /// <inheritdoc />
        public void SetReferenceProbes(ReferenceProbesDto? probes)
        {
            if (probes is null)
            {
                throw new ArgumentNullException(nameof(probes));
            }

            // Each overlay is called with the list for its probe type from the same DTO, in a
            // fixed order.
            PointProbesOverlay.SetReferenceProbes(probes.Points);
            AnchorPointProbesOverlay.SetReferenceProbes(probes.AnchorPoints);
            LineProbesOverlay.SetReferenceProbes(probes.Lines);
            BendLineProbesOverlay.SetReferenceProbes(probes.BendLines);
            ExtremeLineProbesOverlay.SetReferenceProbes(probes.ExtremeLines);
            RodLineProbesOverlay.SetReferenceProbes(probes.RodLines);
            TransLineProbesOverlay.SetReferenceProbes(probes.TransLines);
            CrackProbesOverlay.SetReferenceProbes(probes.CrackProbes);
            TorsionLineProbesOverlay.SetReferenceProbes(probes.TorsionLines);
            DicAreaProbesOverlay.SetReferenceProbes(probes.DicAreas);
            NetProbesOverlay.SetReferenceProbes(probes.Nets);
            RosetteProbesOverlay.SetReferenceProbes(probes.Rosettes);
            ValsaBexoolProbesOverlay.SetReferenceProbes(probes.ValsaBexools);
        }

        /// <inheritdoc />
        public void UpdateTrackedPositions(TrackedProbesDto? probes, MethodVectorOptionsDto vectorOptionsDto)
        {
            if (probes is null)
            {
                throw new ArgumentNullException(nameof(probes));
            }

            if (vectorOptionsDto is null)
            {
                throw new ArgumentNullException(nameof(vectorOptionsDto));
            }

            // Same fan-out as SetReferenceProbes, with one vector options object shared by all
            // overlays. Both arguments are checked first, so no overlay gets an update from a null
            // DTO.
            PointProbesOverlay.UpdateTrackedPositionsFrom(probes.Points, vectorOptionsDto);
            AnchorPointProbesOverlay.UpdateTrackedPositionsFrom(probes.AnchorPoints, vectorOptionsDto);
            LineProbesOverlay.UpdateTrackedPositionsFrom(probes.Lines, vectorOptionsDto);
            BendLineProbesOverlay.UpdateTrackedPositionsFrom(probes.BendLines, vectorOptionsDto);
            ExtremeLineProbesOverlay.UpdateTrackedPositionsFrom(probes.ExtremeLines, vectorOptionsDto);
            RodLineProbesOverlay.UpdateTrackedPositionsFrom(probes.RodLines, vectorOptionsDto);
            TransLineProbesOverlay.UpdateTrackedPositionsFrom(probes.TransLines, vectorOptionsDto);
            CrackProbesOverlay.UpdateTrackedPositionsFrom(probes.CrackProbes, vectorOptionsDto);
            TorsionLineProbesOverlay.UpdateTrackedPositionsFrom(probes.TorsionLines, vectorOptionsDto);
            DicAreaProbesOverlay.UpdateTrackedPositionsFrom(probes.DicAreas, vectorOptionsDto);
            NetProbesOverlay.UpdateTrackedPositionsFrom(probes.Nets, vectorOptionsDto);
            RosetteProbesOverlay.UpdateTrackedPositionsFrom(probes.Rosettes, vectorOptionsDto);
            ValsaBexoolProbesOverlay.UpdateTrackedPositionsFrom(probes.ValsaBexools, vectorOptionsDto);
        }

        /// <inheritdoc />
        public void RemoveAllProbes()
        {
            // All thirteen overlays are emptied, and the selection is cleared last.
            PointProbesOverlay.RemoveAllProbes();
            AnchorPointProbesOverlay.RemoveAllProbes();
            LineProbesOverlay.RemoveAllProbes();
            BendLineProbesOverlay.RemoveAllProbes();
            ExtremeLineProbesOverlay.RemoveAllProbes();
            RodLineProbesOverlay.RemoveAllProbes();
            TransLineProbesOverlay.RemoveAllProbes();
            CrackProbesOverlay.RemoveAllProbes();
            TorsionLineProbesOverlay.RemoveAllProbes();
            DicAreaProbesOverlay.RemoveAllProbes();
            NetProbesOverlay.RemoveAllProbes();
            RosetteProbesOverlay.RemoveAllProbes();
            ValsaBexoolProbesOverlay.RemoveAllProbes();
            SelectedMarkerViewModel = null;
        }

        /// <inheritdoc />
        public ReferenceProbesDto CreateReferenceDto()
        {
            // Reference DTOs are built only while a mapper is in place; this check runs before any
            // probe is converted.
            if (Mapper is null)
            {
                throw new InvalidOperationException($"{nameof(Mapper)} must be initialized.");
            }

            // Turned into a list so that the index used by Parallel.ForEach and by the check below
            // refers to the same probe.
            List<IProbeViewModel> allProbes = OverlayViewModels.SelectMany(o => o.GetGenericProbes()).ToList();
            var probeDtos = new ReferenceProbeDto[allProbes.Count];
            // The overload with a loop index writes each result into its own slot, so no locking
            // is needed and probeDtos keeps the order of allProbes. For example, three probes fill
            // slots 0, 1 and 2, whichever finishes first.
            Parallel.ForEach(allProbes, (probe, state, i) =>
            {
                // A null result from TryCreateGenericReferenceDto marks a probe that could not be
                // converted.
                probeDtos[i] = probe.TryCreateGenericReferenceDto(false);
            });

            for (var i = 0; i < probeDtos.Length; i++)
            {
                // Any probe that could not be converted aborts the whole export; the exception
                // carries that probe's Name as its parameter name and the point-mapping message
                // from the resources.
                if (probeDtos[i] == null)
                {
                    throw new ArgumentOutOfRangeException(allProbes[i].Name, Strings.PointMappingUnknown);
                }
            }

            // Groups the DTOs by Type. Cast throws if a DTO's class does not match its Type, and
            // DTOs whose Type is none of the thirteen listed are left out. Example: DTOs of types
            // Point, Line, Point give Points two entries, Lines one and every other list none.
            return new ReferenceProbesDto
            {
                Points = probeDtos.Where(p => p.Type == ProbeTypeDto.Point).Cast<ReferencePointProbeDto>().ToList(),
                AnchorPoints = probeDtos.Where(p => p.Type == ProbeTypeDto.AnchorPoint).Cast<ReferenceAnchorPointProbeDto>().ToList(),
                Lines = probeDtos.Where(p => p.Type == ProbeTypeDto.Line).Cast<ReferenceLineProbeDto>().ToList(),
                ExtremeLines = probeDtos.Where(p => p.Type == ProbeTypeDto.ExtremeLine).Cast<ReferenceExtremeLineProbeDto>().ToList(),
                RodLines = probeDtos.Where(p => p.Type == ProbeTypeDto.RodLine).Cast<ReferenceRodLineProbeDto>().ToList(),
                TransLines = probeDtos.Where(p => p.Type == ProbeTypeDto.TransLine).Cast<ReferenceTransLineProbeDto>().ToList(),
                CrackProbes = probeDtos.Where(p => p.Type == ProbeTypeDto.CrackProbe).Cast<ReferenceCrackProbeDto>().ToList(),
                BendLines = probeDtos.Where(p => p.Type == ProbeTypeDto.BendLine).Cast<ReferenceBendLineProbeDto>().ToList(),
                TorsionLines = probeDtos.Where(p => p.Type == ProbeTypeDto.TorsionLine).Cast<ReferenceTorsionLineProbeDto>().ToList(),
                DicAreas = probeDtos.Where(p => p.Type == ProbeTypeDto.DicArea).Cast<ReferenceDicAreaProbeDto>().ToList(),
                Nets = probeDtos.Where(p => p.Type == ProbeTypeDto.Net).Cast<ReferenceNetProbeDto>().ToList(),
                Rosettes = probeDtos.Where(p => p.Type == ProbeTypeDto.Rosette).Cast<ReferenceRosetteProbeDto>().ToList(),
                ValsaBexools = probeDtos.Where(p => p.Type == ProbeTypeDto.ValsaBexool).Cast<ReferenceValsaBexoolProbeDto>().ToList()
            };
        }

        #endregion

        #region Events

        /// <inheritdoc />
        public event EventHandler<ProbeAddedEventArgs> ProbeAdded
        {
            // The handler is attached to every overlay, so one subscriber hears additions from all
            // thirteen; remove relies on OverlayViewModels yielding the same instances to detach
            // it from each.
            add
            {
                foreach (IProbesOverlayViewModel o in OverlayViewModels)
                {
                    o.ProbeAdded += value;
                }
            }
            remove
            {
                foreach (IProbesOverlayViewModel o in OverlayViewModels)
                {
                    o.ProbeAdded -= value;
                }
            }
        }

        /// <inheritdoc />
        public event EventHandler<ProbeRemovedEventArgs> ProbeRemoved
        {
            // Same forwarding as ProbeAdded: one subscription here becomes one subscription per
            // overlay.
            add
            {
                foreach (IProbesOverlayViewModel o in OverlayViewModels)
                {
                    o.ProbeRemoved += value;
                }
            }
            remove
            {
                foreach (IProbesOverlayViewModel o in OverlayViewModels)
                {
                    o.ProbeRemoved -= value;
                }
            }
        }

        /// <inheritdoc />
        public event PropertyChangedEventHandler? PropertyChanged;

        /// <summary>
        /// CallerMemberName fills in the calling property's name, so setters call this without
        /// arguments, while dependent properties pass their names explicitly.
        /// </summary>
        private void OnPropertyChanged([CallerMemberName] string? propertyName = null)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }

        #endregion

        /// <inheritdoc />
        public void Cleanup()
        {
            // Cleanup needs the canvas for the probe removal and image reset below, so it throws
            // before changing any state if SetCanvas never ran.
            if (ImageCanvas == null)
            {
                throw new InvalidOperationException("Logic error - image canvas must be initialized.");
            }

            // These go through the setters, so notifications and side effects run:
            // AreSecondaryCamerasShown publishes a setup change if it was true, and disabling
            // multiple selection resets EntryProbeType to None if it was enabled.
            HasPairedCameras = false;
            AreSecondaryCamerasShown = false;
            IsWorldMappingWarningVisible = false;
            IsCoordinateSystemUnlockVisible = true;
            IsCoordinateSystemUnlockAvailable = false;
            IsMultipleProbeSelectionEnabled = false;
            SelectedMarkerViewModel = null;

            // An empty list clears the coordinate lines, marks the coordinate system unavailable
            // and hides it.
            UpdateCoordinateSystem(Array.Empty<CoordinateSystemPointsDto>());

            CrackProbesOverlay.EdgeDetector = null;
            TransLineProbesOverlay.EdgeDetector = null;
            TransLineProbesOverlay.SpecimenDiameter = null;
            TorsionLineProbesOverlay.SampleEdgeDetector = null;
            TorsionLineProbesOverlay.SpecimenThicknessOrDiameter = null;
            // Services from UpdateCoordinatesMapper and UpdateOverlayServices are cleared in each
            // overlay, so a later setup must supply them again.
            foreach (IProbesOverlayViewModel o in OverlayViewModels)
            {
                o.CoordinatesMapper = null;
                o.DialogService = null;
                o.LicenseManager = null;
                o.ProbeInfoProvider = null;
                o.ShapeDetector = null;
            }

            // Canvas modification is switched off only while probes are removed, and the finally
            // restores it even if an overlay throws during removal.
            ImageCanvas.IsModificationDisabled = true;
            try
            {
                RemoveAllProbes();
            }
            finally
            {
                ImageCanvas.IsModificationDisabled = false;
            }

            // After the probes are gone, the canvas is reset to no images, no rotation and no
            // brightness, focus or exposure display.
            ImageCanvas.InitializeImages(Array.Empty<Size2I>(), switchingShownCameras: false);
            ImageCanvas.CanvasRotation = ImageCanvasRotationDto.None;
            ImageCanvas.ShowBrightnessIndicator = false;
            ImageCanvas.ShowFocusTool = false;
            ImageCanvas.ShowOverUnderExposure = false;
        }
    }
}
