/*
 * Lets the user build ordered camera pairs for a stereo calibration wizard step and shows live
 * previews of every camera while the step is active. On the first activation it takes camera ids
 * from the stored calibration when modifying, or from the connected cameras when creating. It then
 * builds one preview per camera, with a camera model selector unless the chosen pose strategy
 * needs none, and recreates the stored pairs. Clicking previews fills pairs, and a position
 * monitor's reorder events keep _sortedCameraPairs in the order the user arranged. That order
 * drives GetAssociatedCameraModels and the SelectedPairInfo captured on a committing deactivation,
 * while a UI timer copies the latest images into the previews.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Text;
using System.Threading.Tasks;
using System.Windows;
using Privenex.Application.Requests.Calibration.Dtos;
using Privenex.Application.Requests.Calibration.Queries;
using Privenex.Application.Requests.Cameras.Dtos;
using Privenex.Application.Requests.Cameras.Queries;
using Privenex.Infrastructure;
using Privenex.Infrastructure.Notifications;
using MideNia.Calibration.Resources;
using MideNia.Common.Camera.ViewModels;
using MideNia.Common.Devices;
using MideNia.Common.Wizard;
using Dragablz;
using GalriNor.Types.Grid;
using GalriNor.Types.Utilities;
using GalriNor.Types.Wpf;
using MediatR;
using Prism.Commands;
using Utils.Wpf.Ui.Dialogs;

namespace MideNia.Calibration.ViewModels.Steps
{
  public class StereoCameraSelectionStepVm : StepperWizardPageViewModel<SharedStereoCalibrationWizardData>, IStereoCameraSelectionStepVm
  {
    private readonly ObservableCollection<CameraPreviewViewModel> _cameraPreviews = new ObservableCollection<CameraPreviewViewModel>();
    private readonly ObservableCollection<CameraPairViewModel> _cameraPairs = new ObservableCollection<CameraPairViewModel>();
    private readonly IUiUpdateTimer _uiTimer;
    private readonly CameraModelWizardNavigator _cameraModelWizardNavigator;
    /// <summary>
    /// Pair order as arranged by the user, which can differ from the insertion order of
    /// _cameraPairs. It is consumed by GetAssociatedCameraModels and the commit in
    /// OnDeactivateAsync.
    /// </summary>
    private IList<CameraPairViewModel> _sortedCameraPairs = new List<CameraPairViewModel>();
    /// <summary>
    /// Set when a preview refresh fails, so later ticks do nothing until the message queue is
    /// dismissed or the step is activated again.
    /// </summary>
    private bool _loopErrorOccurred;
    private bool _isModificationOfExisting;
    private IReadOnlyList<StereoCameraInfoDto> _selectedPairInfo;

    /// <inheritdoc />
    public StereoCameraSelectionStepVm(IUiUpdateTimer uiTimer, IDeviceControlViewModel deviceControlViewModel, IDialogService dialogService, IMediator mediator,
      CameraModelWizardNavigator cameraModelWizardNavigator, StepperWizardSharedDataLocator dataLocator)
      : base(dataLocator, dialogService, mediator)
    {
      // Publishes this instance in the wizard's shared data so that other steps using the same
      // data can reach it.
      SharedData.CameraSelectionStep = this;
      _uiTimer = uiTimer;
      _cameraModelWizardNavigator = cameraModelWizardNavigator;
      CameraPreviews = new ReadOnlyObservableCollection<CameraPreviewViewModel>(_cameraPreviews);
      CameraPairs = new ReadOnlyObservableCollection<CameraPairViewModel>(_cameraPairs);

      // Each reorder reported by the monitor replaces _sortedCameraPairs.
      CameraPairMonitor.OrderChanged += CameraPairMonitorOnOrderChanged;

      DeviceControlViewModel = deviceControlViewModel;
      SelectCameraCommand = new DelegateCommand<CameraPreviewViewModel>(SelectCamera);
      RemovePairCommand = new DelegateCommand<CameraPairViewModel>(RemovePair);
    }

    public HorizontalPositionMonitor CameraPairMonitor { get; } = new HorizontalPositionMonitor();

    /// <inheritdoc />
    protected override bool ConfirmDiscard => false;

    /// <inheritdoc />
    protected override bool IsResetAoiRequired => true;

    ///  <inheritdoc />
    protected override RequiredSynchronizationStatus RequiredSynchronizationStatus => RequiredSynchronizationStatus.RequiresEnabled;

    /// <inheritdoc />
    public bool IsCreationOfNew => !IsModificationOfExisting;

    /// <inheritdoc />
    public bool IsModificationOfExisting
    {
      get { return _isModificationOfExisting; }
      private set
      {
        // Notifies only on a real change, and also raises IsCreationOfNew and CanAddNewPair
        // because both are derived from this flag.
        if (_isModificationOfExisting == value)
          return;
        _isModificationOfExisting = value;
        OnPropertyChanged(nameof(IsCreationOfNew));
        OnPropertyChanged(nameof(CanAddNewPair));
        OnPropertyChanged(nameof(IsModificationOfExisting));
      }
    }

    /// <inheritdoc />
    public bool CanAddNewPair => CameraPairs.All(item => item.IsComplete) && IsCreationOfNew;

    /// <inheritdoc />
    public IReadOnlyList<StereoCameraInfoDto> SelectedPairInfo
    {
      get { return _selectedPairInfo; }
      private set
      {
        // Arrays compare by reference here, so each newly built array from a commit raises the
        // notification.
        if (Equals(_selectedPairInfo, value))
          return;
        _selectedPairInfo = value;
        OnPropertyChanged();
      }
    }

    public ReadOnlyObservableCollection<CameraPreviewViewModel> CameraPreviews { get; }
    public ReadOnlyObservableCollection<CameraPairViewModel> CameraPairs { get; }

    public IDeviceControlViewModel DeviceControlViewModel { get; }

    /// <inheritdoc />
    public DelegateCommand<CameraPreviewViewModel> SelectCameraCommand { get; }

    /// <inheritdoc />
    public DelegateCommand<CameraPairViewModel> RemovePairCommand { get; }

    /// <inheritdoc />
    public IReadOnlyList<(CameraModelDto modelForCamera0, CameraModelDto modelForCamera1)> GetAssociatedCameraModels()
    {
      // Built in the user's arranged order. It throws if a pair has no second camera or no chosen
      // model, which includes previews created without a selector for the high-precision grid
      // strategy.
      var associatedModels = new List<(CameraModelDto, CameraModelDto)>();
      foreach (var vm in _sortedCameraPairs)
      {
        var cam1 = vm.FirstCameraVm.CameraModelSelector?.SelectedCameraModel ??
                  throw new InvalidOperationException("Selected camera model cannot be null at this point.");
        var cam2 = vm.SecondCameraVm?.CameraModelSelector?.SelectedCameraModel ??
                   throw new InvalidOperationException("Selected camera model cannot be null at this point.");
        associatedModels.Add((cam1, cam2));
      }
      return associatedModels;
    }

    /// <inheritdoc />
    public void SelectCamera(CameraPreviewViewModel vm)
    {
      // At most one pair can be missing its second camera, because a new pair is only started when
      // CanAddNewPair says all pairs are complete. SingleOrDefault would throw if that ever
      // stopped holding.
      var firstPairWithoutSecondCamera = _cameraPairs.SingleOrDefault(pair => pair.SecondCameraVm == null);
      if (firstPairWithoutSecondCamera != null)
      {
        // Clicking the open pair's own first camera again neither deselects it nor pairs it with
        // itself.
        if (firstPairWithoutSecondCamera.FirstCameraVm == vm)
          return; //unselect camera images are not allowed
        firstPairWithoutSecondCamera.SecondCameraVm = vm;
      }
      else
      {
        if (!CanAddNewPair)
          return;
        var pair = new CameraPairViewModel(vm, null);
        _cameraPairs.Add(pair);
        // The sorted list is seeded here only for the first pair. Otherwise it changes only
        // through CameraPairMonitorOnOrderChanged, AddSelectedCameraPairs, RemovePair and Cleanup.
        if (_cameraPairs.Count == 1)
        {
          _sortedCameraPairs = _cameraPairs.ToList();
        }
      }

      // The preview is marked selected even if it already belongs to another pair, since one
      // camera may take part in several pairs.
      vm.Selected = true;
      OnPropertyChanged(nameof(CanAddNewPair));
    }

    /// <inheritdoc />
    public void ReplaceFirstCameraOfPair(CameraPairViewModel pairVm, CameraPreviewViewModel newCameraVm)
    {
      if (pairVm.FirstCameraVm == newCameraVm)
        return;
      // Choosing the camera already in the other slot swaps the slots instead of duplicating it.
      // For example, pair (A,B) with B chosen as first becomes (B,A).
      if (pairVm.SecondCameraVm == newCameraVm)
      {
        pairVm.SwapCameras();
        return;
      }

      var oldCameraVm = pairVm.FirstCameraVm;
      pairVm.FirstCameraVm = newCameraVm;
      // The flags are recomputed from all pairs, so the old camera stays selected if another pair
      // still uses it.
      UpdateCameraSelected(oldCameraVm);
      UpdateCameraSelected(newCameraVm);
    }

    /// <inheritdoc />
    public void ReplaceSecondCameraOfPair(CameraPairViewModel pairVm, CameraPreviewViewModel newCameraVm)
    {
      if (pairVm.SecondCameraVm == newCameraVm)
        return;
      if (pairVm.FirstCameraVm == newCameraVm)
      {
        pairVm.SwapCameras();
        return;
      }

      var oldCameraVm = pairVm.SecondCameraVm;
      pairVm.SecondCameraVm = newCameraVm;
      // The second slot is empty for the still-open pair, so there may be no old camera to update.
      if (oldCameraVm != null)
      {
        UpdateCameraSelected(oldCameraVm);
      }
      UpdateCameraSelected(newCameraVm);
    }

    /// <inheritdoc />
    protected override async Task OnActivateAsync(bool initialize)
    {
      // Device control is activated before any camera lookups and is deactivated again in
      // OnDeactivateAsync.
      await DeviceControlViewModel.OnActivateAsync().ConfigureAwait(true);
      DeviceControlViewModel.IsActivated = true;

      // Previews and pairs are built only when initialize is true. Later activations reuse them
      // until Cleanup clears the collections.
      if (initialize)
      {
        IReadOnlyList<string> connectedCameraIds;
        IReadOnlyList<(string, string)> selectedCameraPairIds;
        bool canReuseCameraModel;
        if (SharedData.IsModificationOfExisting)
        {
          IsModificationOfExisting = true;
          var calibInfo = await Mediator.Send<CalibrationFileInfoDto>(new GetCameraCalibrationFileInfo3D(SharedData.CalibrationId,
            true, false)).ConfigureAwait(true);
          // Pairs keep the stored order, and connected ids are their distinct cameras. For
          // example, pairs (A,B) and (B,C) give A, B, C.
          selectedCameraPairIds = calibInfo.GetCameraInfos().Cast<StereoCameraInfoDto>().Select(cam =>
            (cam.FirstCameraInfo.CameraId, cam.SecondCameraInfo.CameraId)).ToList();
          connectedCameraIds = selectedCameraPairIds.SelectMany(pair => new[] { pair.Item1, pair.Item2 }).Distinct().ToList();
          canReuseCameraModel = calibInfo.CanReuseCameraModelOnModify;
        }
        else
        {
          // When creating, every connected camera is offered and no pair is preselected.
          connectedCameraIds = await Mediator.Send<string[]>(new GetConnectedCameraIds(false)).ConfigureAwait(true);
          selectedCameraPairIds = null;
          canReuseCameraModel = false;
        }

        await InitializeCameraPreviews(connectedCameraIds, selectedCameraPairIds, canReuseCameraModel).ConfigureAwait(true);
      }

      // These subscriptions are added on every activation and removed in OnDeactivateAsync, so
      // they are only live while the step is active.
      EventNotifier.SubscribeUi<MessageQueueDismissedNotification>(OnMessageQueueDismissedNotification);
      WeakEventManager<IUiUpdateTimer, UiUpdateTimerEventArgs>.AddHandler(_uiTimer, "Tick", UiTimerOnTick);

      // Clearing the flag lets preview refreshes resume after an earlier failure.
      _loopErrorOccurred = false;
      OnPropertyChanged(nameof(CanAddNewPair));
    }

    private async Task InitializeCameraPreviews(IReadOnlyList<string> connectedCameraIds, IReadOnlyList<(string, string)> selectedCameraPairIds, bool canReuseCameraModel)
    {
      IList<CameraDescriptionDto> camInfos = await Mediator.Send<IList<CameraDescriptionDto>>(
        new GetOpenCameraInfo(connectedCameraIds)).ConfigureAwait(true);

      IList<CameraModelDto>[] cameraModelsForAllCameras = await GetCameraModelsForAllCameras(camInfos).ConfigureAwait(true);

      // In modification mode every preview belongs to a stored pair, so all of them start
      // selected.
      AddCameraPreviews(camInfos, cameraModelsForAllCameras, canReuseCameraModel, selectedCameraPairIds != null);

      if (selectedCameraPairIds != null)
        AddSelectedCameraPairs(selectedCameraPairIds);
    }

    private async Task<IList<CameraModelDto>[]> GetCameraModelsForAllCameras(IList<CameraDescriptionDto> camInfos)
    {
      if (SharedData.StereoPoseStrategySelectionStep == null)
        throw new ArgumentNullException(nameof(SharedData.StereoPoseStrategySelectionStep));

      var selectionStep = SharedData.StereoPoseStrategySelectionStep;
      // For high-precision calibration with a calibration grid, null is returned.
      // AddCameraPreviews then builds previews without selectors, and the model check in
      // GetValidationErrors never fires for them.
      if (selectionStep.SelectedStrategyPrimary == StereoPose3dCalibrationStrategyPrimary.HighPrecisionCalibration &&
          selectionStep.SelectedStrategySecondary == StereoPose3dCalibrationStrategySecondary.CalibrationGrid)
        return null;

      var query = new GetApplicableCameraModels(camInfos.OfType<ICameraDescription>().ToArray());
      var cameraModelsForAllCameras = await Mediator.Send<IList<CameraModelDto>[]>(query).ConfigureAwait(true);
      // AddCameraPreviews matches camInfos[i] with the model list at the same index, so the
      // lengths must agree.
      if (camInfos.Count != cameraModelsForAllCameras.Length)
        throw new InvalidOperationException("Logic error: camInfos.Count != cameraModelsForAllCameras.Length");
      return cameraModelsForAllCameras;
    }

    private void AddCameraPreviews(IList<CameraDescriptionDto> camInfos, IList<CameraModelDto>[] cameraModelsForAllCameras, bool canReuseCameraModel, bool markSelected)
    {
      for (var i = 0; i < camInfos.Count; i++)
      {
        var cam = camInfos[i];
        CameraPreviewViewModel vm;
        if (cameraModelsForAllCameras != null)
        {
          var models = cameraModelsForAllCameras[i].ToList();
          // The reuse entry, pointing at the existing calibration, is placed first. In
          // modification mode models.First() is preselected, so it becomes the default when reuse
          // is allowed. Otherwise the first applicable model is the default, and an empty list
          // would make First throw.
          if (SharedData.IsModificationOfExisting && canReuseCameraModel)
          {
            var reuse = new CameraModelDto(SharedData.CalibrationId) { Source = CameraModelSourceDto.Calibration3D };
            models.Insert(0, reuse);
          }

          var selectorVm = new CameraModelSelectorViewModel(cam.Id, models, SharedData, _cameraModelWizardNavigator);
          vm = new CameraPreviewViewModel(cam, selectorVm);
          if (SharedData.IsModificationOfExisting)
            selectorVm.SelectedCameraModel = models.First();
        }
        else
        {
          vm = new CameraPreviewViewModel(cam, null);
        }

        vm.Selected = markSelected;
        _cameraPreviews.Add(vm);
      }
    }

    private void AddSelectedCameraPairs(IReadOnlyList<(string, string)> selectedCameraPairIds)
    {
      foreach (var pairId in selectedCameraPairIds)
      {
        // Single throws if a stored camera id has no preview or more than one.
        var firstCameraVm = _cameraPreviews.Single(item => item.Id == pairId.Item1);
        var secondCameraVm = _cameraPreviews.Single(item => item.Id == pairId.Item2);
        var vm = new CameraPairViewModel(firstCameraVm, secondCameraVm);
        _cameraPairs.Add(vm);
        // The sorted list starts in the stored pair order.
        _sortedCameraPairs.Add(vm);
      }
    }

    /// <inheritdoc />
    protected override async Task OnDeactivateAsync(bool commit)
    {
      // Handlers are removed before device control is deactivated, so no more preview ticks are
      // processed after this point.
      WeakEventManager<IUiUpdateTimer, UiUpdateTimerEventArgs>.RemoveHandler(_uiTimer, "Tick", UiTimerOnTick);
      EventNotifier.Unsubscribe<MessageQueueDismissedNotification>(OnMessageQueueDismissedNotification);
      DeviceControlViewModel.IsActivated = false;
      await DeviceControlViewModel.OnDeactivateAsync().ConfigureAwait(true);

      if (commit)
      {
        SharedData.IsSynchronizationWarningSuppressed = false;
        // Captured only on commit, in the user's arranged order. A pair whose GetCameraInfoDto
        // returns null aborts the commit with an exception.
        SelectedPairInfo = _sortedCameraPairs.Select(o => o.GetCameraInfoDto() ??
          throw new InvalidOperationException("Logic error - Camera pairs should be completed.")).ToArray();
      }
    }

    /// <inheritdoc />
    protected override async Task<IReadOnlyList<string>> GetAllRequestedCameraIds()
    {
      // Uses the same two id sources as OnActivateAsync, so both agree on which cameras the step
      // needs.
      if (!SharedData.IsModificationOfExisting)
        return await Mediator.Send<string[]>(new GetConnectedCameraIds(false)).ConfigureAwait(true);

      var calibInfo = await Mediator.Send<CalibrationFileInfoDto>(new GetCameraCalibrationFileInfo3D(SharedData.CalibrationId,
        true, false)).ConfigureAwait(true);
      return calibInfo.GetCameraInfos().Cast<StereoCameraInfoDto>().SelectMany(cam => cam.GetCameraIds()).Distinct().ToList();
    }

    /// <inheritdoc />
    protected override string GetValidationErrors()
    {
      // Every failed check adds one line, and an empty string means none of the checks failed.
      var errors = new StringBuilder();
      if (_cameraPairs.Count == 0)
      {
        errors.AppendLine(Strings.NoCameraSelected);
      }

      if (_cameraPairs.Any(o => !o.IsComplete))
      {
        errors.AppendLine(Strings.IncompletePair);
      }

      // Reference comparison, so a pair holding the same preview twice is reported.
      if (_cameraPairs.Any(o => o.FirstCameraVm == o.SecondCameraVm))
      {
        errors.AppendLine(Strings.CannotPairWithItself);
      }

      // Check for identical pairs
      for (int i = 0; i < _cameraPairs.Count; i++)
      {
        var pair1 = _cameraPairs[i];
        bool isDuplicate = false;

        for (int j = i + 1; j < _cameraPairs.Count; j++)
        {
          var pair2 = _cameraPairs[j];

          // Order does not matter here: (A,B) and (B,A) count as identical.
          if ((pair1.FirstCameraVm == pair2.FirstCameraVm && pair1.SecondCameraVm == pair2.SecondCameraVm) ||
              (pair1.FirstCameraVm == pair2.SecondCameraVm && pair1.SecondCameraVm == pair2.FirstCameraVm))
          {
            isDuplicate = true;
            break;
          }
        }

        if (isDuplicate)
        {
          errors.AppendLine(Strings.IdenticalPairsError);
          // The duplicate message is added once, however many duplicates exist.
          break;
        }
      }

      // Only cameras that have a model selector are checked, so previews without selectors never
      // trigger this error.
      if (_cameraPairs.Any(o => (o.FirstCameraVm.CameraModelSelector != null && o.FirstCameraVm.CameraModelSelector.SelectedCameraModel == null) ||
                                (o.SecondCameraVm?.CameraModelSelector != null && o.SecondCameraVm.CameraModelSelector.SelectedCameraModel == null)))
      {
        errors.AppendLine(Strings.CameraModelMustBeSpecified);
      }

      return errors.ToString();
    }

    private void OnMessageQueueDismissedNotification(MessageQueueDismissedNotification notification)
    {
      _loopErrorOccurred = false;
    }

    private void CameraPairMonitorOnOrderChanged(object sender, OrderChangedEventArgs e)
    {
      // Replaces the list wholesale with the monitor's new order. Items are expected to be
      // CameraPairViewModel, or the cast throws.
      _sortedCameraPairs = e.NewOrder.Cast<CameraPairViewModel>().ToList();
    }

    private void RemovePair(CameraPairViewModel vm)
    {
      // The pair leaves both lists before selection is recomputed, so its cameras become
      // unselected unless another pair still uses them.
      _cameraPairs.Remove(vm);
      _sortedCameraPairs.Remove(vm);
      UpdateCameraSelected(vm.FirstCameraVm); 
      if(vm.SecondCameraVm != null)
        UpdateCameraSelected(vm.SecondCameraVm);
      OnPropertyChanged(nameof(CanAddNewPair));
    }

    private void UpdateCameraSelected(CameraPreviewViewModel vm)
    {
      // A preview is selected exactly when at least one remaining pair contains it in either slot.
      vm.Selected = _cameraPairs.Any(item => vm == item.FirstCameraVm || vm == item.SecondCameraVm);
    }

    private async void UiTimerOnTick(object sender, UiUpdateTimerEventArgs args)
    {
      // A snapshot lets the loop index stay stable even if the collection changes during the
      // await.
      var cameraPreviews = CameraPreviews.ToList();
      // Refreshing is skipped when the step is not ready, when there is nothing to show, or after
      // a previous failure.
      if (!IsReady || cameraPreviews.Count == 0 || _loopErrorOccurred)
        return;

      // The deferral is held until the method exits, including across the awaited image request.
      using var _ = args.GetDeferral();
      try
      {
        using DisposableList<CameraImageB> images =
          await Mediator.Send<DisposableList<CameraImageB>>(new GetLastCameraImages(true, Array.Empty<string>())).ConfigureAwait(true);
        if (images == null)
          return;

        // Images are matched to previews purely by index, so a count mismatch is raised and
        // handled by the catch below.
        if (cameraPreviews.Count != images.Count)
          throw new IndexOutOfRangeException("Camera preview count and images count does not equal.");

        for (int i = 0; i < images.Count; i++)
        {
          // The first frame allocates a bitmap for the preview, and later frames are copied into
          // that same bitmap.
          var writable = cameraPreviews[i].Image;
          if (writable == null)
            cameraPreviews[i].Image = images[i].Image.ToWritableBitmap();
          else
            images[i].Image.CopyToBitmapSource(writable);
        }
      }
      catch (Exception e)
      {
        // One notification is published per failure. The flag then blocks further ticks until a
        // MessageQueueDismissedNotification arrives or the step is activated again.
        EventNotifier.Publish(new UiUpdateErrorNotification(Common.Resources.Strings.UpdateImagesFailed + " " + e.Message));
        Log.Error("Update camera preview image failed.", e);
        _loopErrorOccurred = true;
      }
    }

    public override void Cleanup()
    {
      // The property setter is used so that IsCreationOfNew and CanAddNewPair notifications fire
      // as well.
      IsModificationOfExisting = false;
      SelectedPairInfo = null;
      _cameraPreviews.Clear();
      _cameraPairs.Clear();
      // The sorted list is cleared in place, so it stays empty until a first pair or a reorder
      // replaces it.
      _sortedCameraPairs.Clear();
    }
  }
}
