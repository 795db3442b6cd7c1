/*
 * Abstract base view model that loads one method's computation, correspondence-finder,
 * vector-display and vibrography options through MediatR queries and sends user edits back as
 * commands. OnActivateAsync is expected after MethodId is set: it fills the option objects from
 * the query DTOs, then attaches property-change handlers and subscribes to UI notifications that
 * reload parts of the state. OnDeactivateAsync removes those subscriptions and clears the selected
 * probe. SetSelectedMarkerViewModel wires the selected probe's computed items so that toggling one
 * sends an UpdateComputedValueSelection command for that probe.
 */
using System;
using System.Threading.Tasks;
using Privenex.Application.Requests.Methods.Dtos;
using Privenex.Infrastructure;
using MideNia.Common.Canvas.ViewModels.Probes.Common;
using MideNia.Common.Controls.ViewModel;
using MideNia.Common.Measurement.ViewModels;
using MideNia.Common.Notifications;
using MideNia.Common.Options;
using MediatR;
using Nito.Mvvm;
using PropertyChanged;
using Q = Privenex.Application.Requests.Methods.Queries;
using C = Privenex.Application.Requests.Methods.Commands;
using M = Privenex.Application.Requests.Measurement;
using S = Privenex.Application.Requests.Settings;
using MideNia.Common.Resources;
using Privenex.WpfUtils.Tasks;
using Sentinel.Licensing;
using Utils.Logger;
using Privenex.Application.Requests.Methods.Notifications;
using Privenex.Application.Requests.Methods.Factories;
using Utils.Wpf.Ui.Dialogs;
using Prism.Commands;
using System.Linq;

namespace MideNia.Common.Canvas.ViewModels {
  public abstract class ComputationOptionsViewModel : IComputationOptionsViewModel
  {
    private static readonly ILogger Log = LogManager.GetLogger(typeof(ComputationOptionsViewModel));

    private readonly IMediator _mediator;
    private readonly IDialogService _dialogService;
    private readonly IComputationOptionsFactory _optionsFactory;
    /// <summary>
    /// Holds the vibrography update started by the latest property change, so further changes can
    /// be ignored while it is still running.
    /// </summary>
    private NotifyTask _updateVibrographyInfoTask;

    protected ComputationOptionsViewModel(
      IMediator mediator, IDialogService dialogService, IComputationOptionsFactory optionsFactory,
      ILicenseManager licenseManager, ICorrespondenceFindingModeSelectorViewModel correspondenceFindingModeSelector) {
      _mediator = mediator ?? throw new ArgumentNullException(nameof(mediator));
      _dialogService = dialogService ?? throw new ArgumentNullException(nameof(dialogService));
      _optionsFactory = optionsFactory ?? throw new ArgumentNullException(nameof(optionsFactory));
      LicenseManager = licenseManager ?? throw new ArgumentNullException(nameof(licenseManager));
      CorrespondenceFindingModeSelector = correspondenceFindingModeSelector ?? throw new ArgumentNullException(nameof(correspondenceFindingModeSelector));

      // The command captures the constructor arguments and runs the revert as a task whose
      // failures are passed to WithLogger together with the dialog service.
      var command = new DelegateCommand(() => RevertMethodOptions(optionsFactory, dialogService).WithLogger(Log, dialogService));
      MethodComputationOptions =
        new MethodComputationOptions(command, Strings.RevertTemporalOptionsToApplicationDefaultsTooltip);

      VectorDisplayOptions = new VectorDisplayOptions();

      VibrographyOptions = new VibrographyOptions();
    }

    protected ILicenseManager LicenseManager { get; }

    public string MethodId { get; set; }
    public bool Is3D { get; set; }
    public bool IsActivated { get; set; }

    public MethodComputationOptions MethodComputationOptions { get; }
    public CorrespondenceFinderOptions CorrespondenceFinderOptions { get; private set; }
    public VectorDisplayOptions VectorDisplayOptions { get; }
    public VibrographyOptions VibrographyOptions { get; }
    public ICorrespondenceFindingModeSelectorViewModel CorrespondenceFindingModeSelector { get; }
    public bool HasTransversalOptions => SelectedMarkerViewModel?.TransComputationOptions != null;
    public bool HasPointSpectrumLicense { get; private set; }
    public IProbeViewModel SelectedMarkerViewModel { get; private set; }

    /// <summary>
    /// Moves the SelectionChanged handler from the old probe's computed items to the new probe's
    /// items; passing the already selected probe returns early so handlers are never attached
    /// twice.
    /// </summary>
    public virtual void SetSelectedMarkerViewModel(IProbeViewModel value) {

      if (SelectedMarkerViewModel == value) {
        return;
      }

      if (SelectedMarkerViewModel != null) {
        foreach (var item in SelectedMarkerViewModel.ComputedItems) {
          item.SelectionChanged -= ComputedItemOnSelectionChanged;
        }
      }

      SelectedMarkerViewModel = value;

      if (SelectedMarkerViewModel != null) {
        foreach (var item in SelectedMarkerViewModel.ComputedItems) {
          item.SelectionChanged += ComputedItemOnSelectionChanged;
        }
      }

    }

    public virtual async Task OnActivateAsync() {

      // Either the offline or the live point-spectrum feature is enough to report the license as
      // present.
      HasPointSpectrumLicense = LicenseManager.IsFeatureAvailable(Feature.PointSpectrum) ||
        LicenseManager.IsFeatureAvailable(Feature.LivePointSpectrum);

      try {

        // The four queries run one after another, and ConfigureAwait(true) resumes on the captured
        // context so the option objects are updated there.
        var computationOptionsDto = await _mediator
          .Send(new Privenex.Application.Requests.Methods.Queries.GetMethodComputationOptions(MethodId))
          .ConfigureAwait(true);

        var ci = await _mediator
          .Send(new M.Queries.GetCorrespondenceFinderOptions(MethodId))
          .ConfigureAwait(true);

        var vo = await _mediator
          .Send(new Q.GetMethodVectorOptions(MethodId))
          .ConfigureAwait(true);

        var vib = await _mediator
          .Send(new Q.GetMethodVibrographyOptions(MethodId))
          .ConfigureAwait(true);

        MethodComputationOptions.UpdateFromDto(computationOptionsDto);
        MethodComputationOptions.IsTransSupportedByLicense = LicenseManager.IsFeatureAvailable(Feature.Transversal);

        // The correspondence-finder object is built only when the query returns options; otherwise
        // the property keeps its previous value, which is null after deactivation.
        if (ci != null) {
          CorrespondenceFinderOptions = new CorrespondenceFinderOptions(_dialogService, _optionsFactory);
          CorrespondenceFinderOptions.UpdateFromDto(ci);
        }

        VectorDisplayOptions.UpdateFromDto(vo);
        // The handler is attached only after the DTO is applied, so any change notifications
        // raised while loading are not sent back as a SetMethodVectorOptions command.
        VectorDisplayOptions.PropertyChanged += VectorDisplayOptionsOnPropertyChanged;

        VibrographyOptions.UpdateFromDto(vib);

        // With hasPropertyChanged false, the options are committed only if the info query adjusts
        // the window size under zero padding.
        await UpdateAndCommitVibrographyInfo(hasPropertyChanged: false)
          .ConfigureAwait(true);

        VibrographyOptions.PropertyChanged += VibrographyOptionsOnPropertyChanged;

        await UpdateUsedProbeTypes().ConfigureAwait(true);

      } finally {

        // Subscribing in finally keeps the notifications active even when one of the queries
        // throws, so later notifications can still refresh the options.
        EventNotifier.SubscribeUi<CameraOrImageSetupChanged>(OnCameraOrImageSetupChanged);
        EventNotifier.SubscribeUi<MethodComputationOptionsChanged>(OnMethodComputationOptionsChanged);
        EventNotifier.SubscribeUi<ReferenceProbesAddedOrRemovedNotification>(OnReferenceProbesAddedOrRemovedNotification);
        EventNotifier.SubscribeUi<ReferenceProbesImportedNotification>(OnReferenceProbesImportedNotification);
      }
    }

    public virtual Task OnDeactivateAsync() {

      // Removing a handler that was never attached has no effect, so deactivation also works after
      // an activation that failed part way.
      EventNotifier.Unsubscribe<ReferenceProbesImportedNotification>(OnReferenceProbesImportedNotification);
      EventNotifier.Unsubscribe<ReferenceProbesAddedOrRemovedNotification>(OnReferenceProbesAddedOrRemovedNotification);
      EventNotifier.Unsubscribe<MethodComputationOptionsChanged>(OnMethodComputationOptionsChanged);
      EventNotifier.Unsubscribe<CameraOrImageSetupChanged>(OnCameraOrImageSetupChanged);

      VectorDisplayOptions.PropertyChanged -= VectorDisplayOptionsOnPropertyChanged;
      VibrographyOptions.PropertyChanged -= VibrographyOptionsOnPropertyChanged;

      // Cleared through the setter, so the computed item handlers of this probe are detached on
      // deactivation.
      SetSelectedMarkerViewModel(null);
      // Clearing it makes the next activation rebuild it and makes UpdateComputationOptions skip
      // the reload in the meantime.
      CorrespondenceFinderOptions = null;

      return Task.CompletedTask;
    }

    protected virtual void OnCameraOrImageSetupChanged(CameraOrImageSetupChanged ntx) {

      // Runs without awaiting; exceptions are passed to the logger.
      UpdateAndCommitVibrographyInfo(hasPropertyChanged: false)
        .WithLogger(Log);
    }

    /// <summary>
    /// Sends the current history length and window size to GetMethodVibrographyInfo and applies the
    /// returned values. Example: the user sets a window of 1000 samples, zero padding is allowed,
    /// and the query returns 1024; the DTO is changed to 1024 and saved once, and propertyApplied
    /// prevents a second save.
    /// </summary>
    private async Task UpdateAndCommitVibrographyInfo(bool hasPropertyChanged) {
      if (MethodId == null) {
        return;
      }

      var dto = VibrographyOptions.CreateDto();

      var q = new Q.GetMethodVibrographyInfo(MethodId,
        dto.FrequencyHistoryLengthSeconds, dto.WindowSizeSamples);

      var vos = await _mediator
        .Send(q)
        .ConfigureAwait(true);

      VibrographyOptions.UpdateFromDto(vos);

      var propertyApplied = false;

      if (VibrographyOptions.AllowZeroPadding && dto.WindowSizeSamples != VibrographyOptions.WindowSizeSamples) {
        dto.WindowSizeSamples = VibrographyOptions.WindowSizeSamples;

        var c = new C.SetMethodVibrographyOptions(dto);

        await _mediator
          .Send(c)
          .ConfigureAwait(true);

        propertyApplied = true;
      }

      // When a user edit started the update and no adjustment was saved, the DTO still holds the
      // edited values and is saved once; with neither condition, nothing is written.
      if (hasPropertyChanged && !propertyApplied) {
        var c = new C.SetMethodVibrographyOptions(dto);

        await _mediator
          .Send(c)
          .ConfigureAwait(true);
      }
    }

    private void OnMethodComputationOptionsChanged(MethodComputationOptionsChanged ntx) {

      // Notifications for other methods are ignored.
      if (ntx.MethodId == MethodId) {
        UpdateComputationOptions().WithLogger(Log);
      }
    }

    private async Task UpdateComputationOptions() {

      var q = new Privenex.Application.Requests.Methods.Queries.GetMethodComputationOptions(MethodId);

      var computationOptionsDto = await _mediator
        .Send(q)
        .ConfigureAwait(true);

      MethodComputationOptions.UpdateFromDto(computationOptionsDto);

      //
      // update options for correspondence finder
      //

      if (CorrespondenceFinderOptions != null) {

        // Only the object created during activation is refreshed; no new one is built here.
        var q2 = new M.Queries.GetCorrespondenceFinderOptions(MethodId);

        var ci = await _mediator
          .Send(q2)
          .ConfigureAwait(true);

        CorrespondenceFinderOptions.UpdateFromDto(ci);
      }
    }

    private void OnReferenceProbesAddedOrRemovedNotification(ReferenceProbesAddedOrRemovedNotification ntx) {
      UpdateUsedProbeTypes().WithLogger(Log);
    }

    private void OnReferenceProbesImportedNotification(ReferenceProbesImportedNotification ntx) {
      UpdateUsedProbeTypes().WithLogger(Log);
    }

    private async Task UpdateUsedProbeTypes() {

      var q = new Privenex.Application.Requests.Methods.Queries.GetMethodReferenceProbes(MethodId);

      var rp = await _mediator
        .Send(q)
        .ConfigureAwait(true);

      // Each type appears once in the list, even when several reference probes share it.
      VectorDisplayOptions.UsedProbeTypes =
        rp.GetAll()
          .Select(item => item.Type)
          .Distinct()
          .ToList();
    }

    private void ComputedItemOnSelectionChanged(object sender, EventArgs e) {
      // Only computed quantity items are expected as senders; any other sender throws.
      if (!(sender is ComputedQuantityItem item)) {
        throw new ArgumentException();
      }

      // The item is captured by the lambda, so the update uses the IsSelected value it has when
      // the task runs.
      NotifyTask.Create(() => UpdateProbeComputedQuantityItemAsync(item)).WithLogger(Log);
    }

    private void VectorDisplayOptionsOnPropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e) {
      // Each property change sends a full snapshot of the vector options, not just the changed
      // property.
      NotifyTask.Create(() => {
        var q = new C.SetMethodVectorOptions(VectorDisplayOptions.CreateDto());
        return _mediator.Send(q);
      }).WithLogger(Log);
    }

    private void VibrographyOptionsOnPropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e) {

      // A change raised while an earlier update is still running starts no second update,
      // including changes raised while that update applies its own DTO.
      if (_updateVibrographyInfoTask is { IsCompleted: false }) {
        return;
      }

      // The update method is called immediately and runs up to its first await before the task is
      // stored.
      _updateVibrographyInfoTask = NotifyTask
        .Create(UpdateAndCommitVibrographyInfo(hasPropertyChanged: true))
        .WithLogger(Log);
    }

    /// <summary>
    /// Needs an open method and a selected probe; without them the task fails and the error is
    /// logged by the caller.
    /// </summary>
    private async Task UpdateProbeComputedQuantityItemAsync(ComputedQuantityItem item) {
      if (MethodId == null) {
        throw new InvalidOperationException("Method must be open.");
      }

      var selectedMarker = SelectedMarkerViewModel ??
        throw new InvalidOperationException("Probe must be selected.");

      var gq = new S.Queries.GetGlobalTrackingSettings();

      var st = await _mediator
        .Send(gq)
        .ConfigureAwait(true);

      // Configurable value types take the global default averaging time, for example 2.5 seconds
      // becomes 2.5m; all other types use 0.
      var vsc =
        new ValueConfigDto {
          ProbeId = selectedMarker.Id,
          ComputedValueType = item.ValueType,

          AveragingSec = item.ValueType.IsConfigurableValueType()
            ? (decimal) st.DefaultAveragingSeconds
            : 0
        };

      // The same command both adds and removes the value selection, depending on IsSelected.
      var c = new M.Commands.UpdateComputedValueSelection(MethodId, vsc, item.IsSelected);

      await _mediator.Send(c).ConfigureAwait(true);
    }

    /// <summary>
    /// Asks for confirmation first; a negative answer leaves the options unchanged.
    /// </summary>
    private async Task RevertMethodOptions(IComputationOptionsFactory optionsFactory, IDialogService dialogService) {

      var result =
        await dialogService.ShowQuestion(Strings.RevertOptions,
            Strings.RevertTemporalOptionsToApplicationDefaultsQuestion)
          .ConfigureAwait(true);

      if (result.IsNegative()) {
        return;
      }

      var defaultOptionsDto = optionsFactory.CreateMethodDefault();

      // The defaults are applied only to the local options object; no command is sent from here.
      MethodComputationOptions.UpdateFromDto(defaultOptionsDto);
    }
  }
}
