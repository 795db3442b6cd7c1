#nullable enable
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using Privenex.Application.Requests.Common.Services;
using Privenex.Application.Requests.Methods.Dtos;
using Privenex.Application.Requests.Measurement.Dtos;
using Privenex.Application.Requests.Methods.Services;
using MideNia.Common.Canvas.Resources;
using MideNia.Common.Canvas.ViewModels.Probes.Common;
using Privenex.WpfUtils.Tasks;
using GalriNor.Types.Calibration;
using Sentinel.Licensing;
using Utils.Common.Validation;
using Utils.Logger;
using Utils.Wpf.Ui.Dialogs;
using WpfCanvas.Common.Overlays.Elements.ViewModels;

namespace MideNia.Common.Canvas.ViewModels.Overlays.Common;

/// <summary>
/// Abstract base implementation of <see cref="IProbesOverlayViewModel"/> providing common functionality
/// for managing a collection of computed probes.
/// </summary>
/// <typeparam name="TBaseProbeViewModel">The base type for probe view models (can be an interface or abstract base class).</typeparam>
/// <typeparam name="TProbeViewModel">The concrete probe view model type that must implement <see cref="IComputedProbeViewModel{TReferenceProbeDto, TTrackedProbeDto}"/>.</typeparam>
/// <typeparam name="TReferenceProbeDto">The reference probe DTO type used for computation.</typeparam>
/// <typeparam name="TTrackedProbeDto">The tracked probe DTO type used for incremental updates.</typeparam>
public abstract class ProbesOverlayViewModel<TBaseProbeViewModel, TProbeViewModel, TReferenceProbeDto, TTrackedProbeDto> 
    : IProbesOverlayViewModel, INotifyPropertyChanged
    where TBaseProbeViewModel : IMarkerViewModel
    where TProbeViewModel : class, TBaseProbeViewModel, IComputedProbeViewModel<TReferenceProbeDto, TTrackedProbeDto>
    where TReferenceProbeDto : ReferenceProbeDto
    where TTrackedProbeDto : TrackedProbeDto
{
    private readonly ILogger _log;
    private readonly ObservableCollection<TBaseProbeViewModel> _probes = new();
    private ILicenseManager? _licenseManager;
    private IProbeInfoProvider? _probeInfoProvider;
    private IDialogService? _dialogService;
    private IDisplayCoordinatesMapper? _coordinatesMapper;
    private IShapeDetectionService? _shapeDetector;
    private bool _isApiDeviceRunning;
    private CirclePairDetectionOptionsDto? _circlePairDetectionOptionsDto;
    private SpecimenAiDetectionOptionsDto? _specimenAiDetectionOptionsDto;

    #region Constructor

    /// <summary>
    /// Initializes a new instance of <see cref="ProbesOverlayViewModel{TBaseProbeViewModel, TProbeViewModel, TReferenceProbeDto, TTrackedProbeDto}"/>.
    /// </summary>
    /// <param name="referenceProbeFactory">Factory for creating reference probe DTOs.</param>
    protected ProbesOverlayViewModel(IReferenceProbeDtoFactory referenceProbeFactory)
    {
        _log = LogManager.GetLogger(GetType());
        ReferenceProbeFactory = referenceProbeFactory;
        ProbeViewModels = new ReadOnlyObservableCollection<TBaseProbeViewModel>(_probes);
    }

    #endregion
    
    #region Events

    public event EventHandler? ProbeVisualPropertyChanged;
    public event EventHandler<ProbeAddedEventArgs>? ProbeAdded;
    public event EventHandler<ProbeRemovedEventArgs>? ProbeRemoved;
    public event PropertyChangedEventHandler? PropertyChanged;

    #endregion
    
    #region Properties
    
    /// <summary>
    /// Gets or sets the license manager used for feature validation.
    /// </summary>
    public ILicenseManager? LicenseManager { get => _licenseManager; set => SetFieldAndNotify(ref _licenseManager, value, nameof(LicenseManager)); }
    
    /// <summary>
    /// Gets or sets the probe information provider.
    /// </summary>
    public IProbeInfoProvider? ProbeInfoProvider { get => _probeInfoProvider; set => SetFieldAndNotify(ref _probeInfoProvider, value, nameof(ProbeInfoProvider)); }

    /// <summary>
    /// Gets or sets the dialog service for showing messages to the user.
    /// </summary>
    public IDialogService? DialogService { get => _dialogService; set => SetFieldAndNotify(ref _dialogService, value, nameof(DialogService)); }
        
    /// <summary>
    /// Gets or sets the display coordinates mapper, which is also assigned to all probes.
    /// </summary>
    public IDisplayCoordinatesMapper? CoordinatesMapper { get => _coordinatesMapper; set {
            if (Equals(_coordinatesMapper, value))
                return;

            _coordinatesMapper = value;
            OnPropertyChanged(new PropertyChangedEventArgs(nameof(CoordinatesMapper)));
            // Setting null is stored and announced, but it is not pushed to the probes, so they
            // keep their previous mapper. A non-null mapper goes to every existing probe. Probes
            // added later do not receive it from this setter.
            if (value is null)
                return;

            foreach (var probe in _probes)
            {
                ((TProbeViewModel)probe).SetCoordinatesMapper(value);
            }
        } }
    
    /// <summary>
    /// Gets or sets the shape detection service used for automatic probe detection.
    /// </summary>
    public IShapeDetectionService? ShapeDetector { get => _shapeDetector; set => SetFieldAndNotify(ref _shapeDetector, value, nameof(ShapeDetector)); }
    
    /// <summary>
    /// Gets or sets a value indicating whether the API device is running.
    /// </summary>
    public bool IsApiDeviceRunning { get => _isApiDeviceRunning; set => SetFieldAndNotify(ref _isApiDeviceRunning, value, nameof(IsApiDeviceRunning)); }

    /// <summary>
    /// Gets or sets the options for circle-pair detection (classic local approach).
    /// </summary>
    public CirclePairDetectionOptionsDto? CirclePairDetectionOptionsDto { get => _circlePairDetectionOptionsDto; set => SetFieldAndNotify(ref _circlePairDetectionOptionsDto, value, nameof(CirclePairDetectionOptionsDto)); }
    
    /// <summary>
    /// Gets or sets the options for AI-based specimen detection.
    /// </summary>
    public SpecimenAiDetectionOptionsDto? SpecimenAiDetectionOptionsDto { get => _specimenAiDetectionOptionsDto; set => SetFieldAndNotify(ref _specimenAiDetectionOptionsDto, value, nameof(SpecimenAiDetectionOptionsDto)); }
    
    /// <summary>
    /// Gets the displayed probe view models as a read-only observable collection.
    /// </summary>
    public ReadOnlyObservableCollection<TBaseProbeViewModel> ProbeViewModels { get; }

    /// <summary>
    /// Gets the reference probe DTO factory.
    /// </summary>
    protected IReferenceProbeDtoFactory ReferenceProbeFactory { get; }

    #endregion
    
    #region Public methods
    
    /// <summary>
    /// Gets the current probe view models as typed collection.
    /// </summary>
    /// <returns>All probe view models in the collection.</returns>
    protected IEnumerable<TProbeViewModel> GetProbes() => _probes.Cast<TProbeViewModel>();
    
    /// <summary>
    /// Gets the current probe view models as generic collection.
    /// </summary>
    /// <returns>All probe view models in the collection.</returns>
    public IEnumerable<IProbeViewModel> GetGenericProbes() => _probes.Cast<IProbeViewModel>();

    /// <summary>
    /// Attempts to add a new probe at the specified position.
    /// </summary>
    /// <param name="position">The position where a new probe should be added.</param>
    /// <returns><see langword="true"/> if a probe was successfully added.</returns>
    public virtual bool TryAddProbe(CameraPointPx position)
    {
        // The licence check happens before any probe is created, so a refused add leaves the
        // collection and events untouched. The dialog is shown only when DialogService has been
        // assigned.
        if (!LicenseAllowsProbeAdd())
        {
            _log.Warn("Key does not contain this feature.");
            DialogService?.ShowInfo(Strings.LicenseWarning, Strings.LicenseFeatureNotSupported).WithLogger(_log);
            return false;
        }

        TProbeViewModel viewModel = CreateNewProbeViewModel(position);
        // The subscription is made before the probe is added and before ProbeAdded is raised, so
        // visual changes made by ProbeAdded handlers are already forwarded.
        viewModel.VisualPropertyChanged += ViewModelOnVisualPropertyChanged;
        _probes.Add(viewModel);
        ProbeAdded?.Invoke(this, new ProbeAddedEventArgs(viewModel));
        return true;
    }

    public IProbeViewModel CopyProbe(IMarkerViewModel vm)
    {
        Requires.NotNull(vm, nameof(vm));

        if (CoordinatesMapper is null)
            throw new InvalidOperationException("Logic error - coordinates mapper is not assigned!");

        // The cast throws InvalidCastException if the marker is not a TProbeViewModel. Passing
        // false to TryCreateReferenceDto yields a DTO from the source probe, and a null result
        // means the probe cannot currently be described, so copying is refused instead of creating
        // a half-built probe.
        TReferenceProbeDto? dtoOrigin = ((TProbeViewModel)vm).TryCreateReferenceDto(false);
        if (dtoOrigin is null)
            throw new InvalidOperationException("Logic error - attempted to copy a probe in an invalid state.");

        // A factory-made DTO exists here only to supply a new Id. The copy keeps every other value
        // of the source DTO, but it must not share the source's Id, because lookups such as
        // SetReferencePositionsFrom use Single on Id and would throw if two probes matched.
        TReferenceProbeDto dtoCopy = ReferenceProbeFactory.Create<TReferenceProbeDto>(CoordinatesMapper.Is3D);
        dtoOrigin.Id = dtoCopy.Id;

        // The copy goes through the internal factory path, so it is wired to
        // ViewModelOnVisualPropertyChanged and has automatic changes enabled, the same as loaded
        // probes.
        TProbeViewModel copy = CreateProbeViewModelFromDtoInternal(dtoOrigin);
        _probes.Add(copy);
        ProbeAdded?.Invoke(this, new ProbeAddedEventArgs(copy));

        return copy;
    }

    /// <summary>
    /// Removes the specified probe view model from the collection.
    /// </summary>
    /// <param name="vm">The probe view model to remove.</param>
    /// <exception cref="ArgumentNullException"><paramref name="vm"/> is <see langword="null"/>.</exception>
    /// <exception cref="InvalidOperationException">Probe not found in collection.</exception>
    public void RemoveProbe(IMarkerViewModel vm)
    {
        Requires.NotNull(vm, nameof(vm));
            
        // The cast throws InvalidCastException before removal if the marker is of a different
        // type. Removing a probe that is not in the collection throws, so it cannot be announced
        // twice.
        var probeViewModel = (TProbeViewModel)vm;
        if (!_probes.Remove(probeViewModel))
            throw new InvalidOperationException("Probe ViewModel not found in the collection.");

        // The handler is detached only after a successful removal.
        OnProbeRemoved(probeViewModel);
    }

    /// <summary>
    /// Called when a probe is removed from the collection.
    /// </summary>
    /// <param name="vm">The probe view model being removed.</param>
    private void OnProbeRemoved(TProbeViewModel vm)
    {
        vm.VisualPropertyChanged -= ViewModelOnVisualPropertyChanged;
        ProbeRemoved?.Invoke(this, new ProbeRemovedEventArgs(vm));
    }

    /// <summary>
    /// Removes all probe view models from the collection.
    /// </summary>
    public void RemoveAllProbes()
    {
        // Each probe is unsubscribed and announced as removed before the collection is cleared, so
        // listeners still see the probes in ProbeViewModels while handling ProbeRemoved. The
        // ToArray snapshot keeps the loop valid even if a handler changes the collection. On an
        // empty collection no events are raised.
        foreach (var vm in ProbeViewModels.ToArray())
            OnProbeRemoved((TProbeViewModel)vm);

        _probes.Clear();
    }
    
    /// <summary>
    /// Sets the reference probes from a collection of reference probe DTOs.
    /// </summary>
    /// <param name="referenceProbes">The reference probe DTOs to load.</param>
    /// <exception cref="ArgumentNullException"><paramref name="referenceProbes"/> is <see langword="null"/>.</exception>
    /// <exception cref="InvalidOperationException">Probe collection is not empty.</exception>
    public void SetReferenceProbes(IReadOnlyList<TReferenceProbeDto> referenceProbes)
    {
        Requires.NotNull(referenceProbes, nameof(referenceProbes));
        // Loading only into an empty collection avoids mixing probes from two sources. Callers are
        // expected to call RemoveAllProbes first.
        if (_probes.Count != 0)
            throw new InvalidOperationException($"Probe collection must be empty, but has {_probes.Count} item(s).");

        // Probes loaded here raise no ProbeAdded event. The order of referenceProbes becomes the
        // order of _probes, and UpdateTrackedPositionsFrom later relies on that order.
        var viewModels = referenceProbes.Select(CreateProbeViewModelFromDtoInternal);
        foreach (var viewModel in viewModels) _probes.Add(viewModel);
    }

    /// <summary>
    /// Creates a probe view model from the reference probe DTO with property changed event handling.
    /// </summary>
    /// <param name="dto">The reference probe DTO.</param>
    /// <returns>A newly created probe view model.</returns>
    private TProbeViewModel CreateProbeViewModelFromDtoInternal(TReferenceProbeDto dto)
    {
        var viewModel = CreateProbeViewModelFromDto(dto);
        // Positions are applied with entireProbe false, so only the auto portion is taken from the
        // DTO at this point. Automatic changes are enabled only after the positions are in place,
        // so the initial setup triggers nothing.
        viewModel.SetReferencePositionsFrom(dto, entireProbe: false);
        viewModel.AreAutomaticChangesAndNotificationsEnabled = true;
        // Every probe created here is subscribed, and OnProbeRemoved is the only place that
        // unsubscribes. A probe dropped from _probes by any other route would keep this handler.
        viewModel.VisualPropertyChanged += ViewModelOnVisualPropertyChanged;
        return viewModel;
    }

    /// <summary>
    /// Gets whether license allows adding a new probe (for example: probes count validation).
    /// </summary>
    protected abstract bool LicenseAllowsProbeAdd();

    /// <summary>
    /// Creates a new probe view model at the specified position.
    /// </summary>
    /// <param name="position">The position where the new probe should be created.</param>
    /// <returns>A newly created probe view model.</returns>
    protected abstract TProbeViewModel CreateNewProbeViewModel(CameraPointPx position);

    /// <summary>
    /// Creates a probe view model from a reference probe DTO without wiring up property change events.
    /// </summary>
    /// <param name="refDto">The reference probe DTO to use.</param>
    /// <returns>A newly created probe view model.</returns>
    protected abstract TProbeViewModel CreateProbeViewModelFromDto(TReferenceProbeDto refDto);

    /// <summary>
    /// Attempts to set the computed value types of the probe view model
    /// from given reference probe DTO.
    /// </summary>
    /// <param name="dto">The reference probe DTO.</param>
    /// <param name="probe">The probe for which the types should be set.</param>
    /// <exception cref="ArgumentNullException"/>
    protected static void TrySetProbeComputedValueTypes(TReferenceProbeDto dto, TProbeViewModel probe)
    {
        if (dto is null)
            throw new ArgumentNullException(nameof(dto));
        if (probe is null)
            throw new ArgumentNullException(nameof(probe));

        // A HashSet gives constant-time lookups for each computed item. Items whose type is not in
        // the DTO are explicitly deselected, not left as they were. Duplicate types in the DTO
        // have no extra effect.
        var set = new HashSet<ComputedValueTypeDto>(dto.ComputedValueTypes);
        foreach (var item in probe.ComputedItems)
        {
            item.IsSelected = set.Contains(item.ValueType);
        }

        // Categories are expanded only after all selections are final, so they reflect the
        // selection taken from the DTO.
        probe.ExpandCategoriesWithSelectedItems();
    }

    /// <summary>
    /// Sets the reference positions back to the probe identified by given reference probe DTO.
    /// </summary>
    /// <param name="referenceProbe">Reference probe to get info from.</param>
    /// <param name="entireProbe">
    /// Pass <see langword="true"/> for entire probe (including non-auto points).
    /// Pass <see langword="false"/> when only the auto portion should be updated.
    /// </param>
    public void SetReferencePositionsFrom(TReferenceProbeDto referenceProbe, bool entireProbe)
    {
        Requires.NotNull(referenceProbe, nameof(referenceProbe));

        // Single throws when no probe, or more than one probe, has the DTO's Id, so the Id must
        // identify exactly one loaded probe.
        TProbeViewModel probe = GetProbes()
            .Single(probe => probe.Id == referenceProbe.Id);

        // Automatic behaviour is suspended so that applying several positions counts as one
        // change. It is re-enabled afterwards, but stays off if the probe's update throws.
        probe.AreAutomaticChangesAndNotificationsEnabled = false;
        probe.SetReferencePositionsFrom(referenceProbe, entireProbe);
        probe.AreAutomaticChangesAndNotificationsEnabled = true;
    }

    /// <summary>
    /// Updates tracked positions from the specified tracked probe DTOs.
    /// </summary>
    /// <param name="trackedProbes">The tracked probe DTOs containing new positions.</param>
    /// <param name="vectorOptionsDto">The vector options used for the computation.</param>
    /// <exception cref="ArgumentNullException">
    /// <paramref name="trackedProbes"/> or <paramref name="vectorOptionsDto"/> are <see langword="null"/>.
    /// </exception>
    public void UpdateTrackedPositionsFrom(IReadOnlyList<TTrackedProbeDto> trackedProbes, MethodVectorOptionsDto vectorOptionsDto)
    {
        Requires.NotNull(trackedProbes, nameof(trackedProbes));
        Requires.NotNull(vectorOptionsDto, nameof(vectorOptionsDto));

        // Tracked DTOs are matched to probes by index, not by Id. The list must therefore have
        // exactly one entry per probe, in the same order as _probes. For example, with 3 probes,
        // trackedProbes[1] updates the second probe.
        if (trackedProbes.Count != _probes.Count)
            throw new InvalidOperationException($"Expected exactly {_probes.Count} item(s), got {trackedProbes.Count}.");

        for (int i = 0; i < _probes.Count; i++)
        {
            var vm = (TProbeViewModel)_probes[i];
            // Automatic changes and notifications are turned off during the update so that
            // intermediate position changes do not trigger recomputation or events. They are then
            // always turned back on, unless UpdateTrackedPositionsFrom throws.
            vm.AreAutomaticChangesAndNotificationsEnabled = false;
            vm.UpdateTrackedPositionsFrom(trackedProbes[i], vectorOptionsDto);
            vm.AreAutomaticChangesAndNotificationsEnabled = true;
        }
    }

    /// <summary>
    /// Handles visual property changed events from probe view models.
    /// </summary>
    private void ViewModelOnVisualPropertyChanged(object? sender, EventArgs args) => ProbeVisualPropertyChanged?.Invoke(this, EventArgs.Empty);

    /// <summary>
    /// Raises the <see cref="PropertyChanged"/> event.
    /// </summary>
    protected void OnPropertyChanged(PropertyChangedEventArgs eventArgs) => PropertyChanged?.Invoke(this, eventArgs);

    /// <summary>
    /// Raises the <see cref="PropertyChanged"/> event for the named property, by default the caller.
    /// </summary>
    protected void OnPropertyChanged([System.Runtime.CompilerServices.CallerMemberName] string? propertyName = null) =>
        OnPropertyChanged(new PropertyChangedEventArgs(propertyName));

    /// <summary>
    /// Raises the <see cref="PropertyChanged"/> event for an overlay setting that the probes are built with.
    /// </summary>
    [PropertyChanged.SuppressPropertyChangedWarnings]
    protected void OnSettingChanged(PropertyTypes setting) => OnPropertyChanged(setting.ToString());

    /// <summary>
    /// Assigns the value to the backing field and raises <see cref="PropertyChanged"/> when it has changed.
    /// </summary>
    private void SetFieldAndNotify<T>(ref T storage, T value, string propertyName)
    {
        // Equals compares reference types by their own equality, so assigning an equal value
        // raises no PropertyChanged.
        if (Equals(storage, value))
            return;

        storage = value;
        OnPropertyChanged(new PropertyChangedEventArgs(propertyName));
    }

    #endregion
    
    public abstract ProbeTypeDto Type { get; }
}
