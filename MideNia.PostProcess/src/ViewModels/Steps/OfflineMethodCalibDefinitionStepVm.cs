/*
 * Picks one of four injected calibration-definition view models according to the calibration type
 * chosen in the shared configuration step. It publishes that choice as the shared definition step
 * and feeds it camera images. On activation it selects the view model, subscribes to its
 * ErrorsChanged so the step revalidates, optionally initializes it, then loads one image per
 * selected camera through the mediator and hands them over. Deactivation removes the subscription.
 * Validation errors and the discard confirmation are taken from the selected view model.
 */
using Privenex.Application.Requests.Cameras.Queries;
using MideNia.Calibration.ViewModels.Steps;
using MideNia.Common.Wizard;
using GalriNor.Types;
using GalriNor.Types.Grid;
using GalriNor.Types.Utilities;
using MediatR;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Privenex.Application.Requests.Calibration.Dtos;
using Privenex.Application.Requests.Calibration.Services;
using Utils.Wpf.Ui.Dialogs;

namespace MideNia.PostProcess.ViewModels.Steps;

public class OfflineMethodCalibDefinitionStepVm : StepperWizardPageViewModel<SharedOfflineMethod2dWizardData>, IOfflineMethodCalibDefinitionStepVm
{
    public OfflineMethodCalibDefinitionStepVm(StepperWizardSharedDataLocator dataLocator, 
        OfflineCalibScaleAndOrientationDefinitionVm scaleAndOrientationDefinitionVm, OfflineCalibScaleOnlyDefinitionVm scaleOnlyDefinitionVm, 
        OfflineCalibGridDefinitionVm gridDefinitionVm, OfflineCalibPerspectiveDefinitionVm perspectiveDefinitionVm,
        IDialogService dialogService, IMediator mediator)
        : base(dataLocator, dialogService, mediator)
    {
        _scaleAndOrientationDefinitionVm = scaleAndOrientationDefinitionVm ?? throw new ArgumentNullException(nameof(scaleAndOrientationDefinitionVm));
        _scaleOnlyDefinitionVm = scaleOnlyDefinitionVm ?? throw new ArgumentNullException(nameof(scaleOnlyDefinitionVm));
        _gridDefinitionVm = gridDefinitionVm ?? throw new ArgumentNullException(nameof(gridDefinitionVm));
        _perspectiveDefinitionVm = perspectiveDefinitionVm ?? throw new ArgumentNullException(nameof(perspectiveDefinitionVm));
    }

    public IOfflineCalibDefinitionVm SelectedDefinitionVm
    {
        get => _selectedDefinitionVm;
        private set
        {
            // Selecting the same instance again, for example on reactivation with an unchanged
            // calibration type, raises no notifications and leaves the shared data untouched.
            if (Equals(_selectedDefinitionVm, value))
                return;

            _selectedDefinitionVm = value;
            // ConfirmDiscard is derived from the selected view model, so its notification
            // accompanies the property's own. The value is also stored in
            // SharedData.DefinitionStep so later steps work on the same instance.
            OnPropertyChanged(nameof(ConfirmDiscard));
            OnPropertyChanged();
            SharedData.DefinitionStep = value;
        }
    }

    protected override async Task OnActivateAsync(bool initialize)
    {
        if(SharedData.ConfigurationStep is null)
            throw new ArgumentNullException(nameof(SharedData.ConfigurationStep));

        // Any calibration type other than the four mapped here throws ArgumentOutOfRangeException.
        SelectedDefinitionVm = SharedData.ConfigurationStep.SelectedCalibrationType switch
        {
            CalibrationType.FullWithGrid => _gridDefinitionVm,
            CalibrationType.Perspective => _perspectiveDefinitionVm,
            CalibrationType.ScaleAndOrientation => _scaleAndOrientationDefinitionVm,
            CalibrationType.ScaleOnly => _scaleOnlyDefinitionVm,
            _ => throw new ArgumentOutOfRangeException()
        };
        // Paired with the unsubscribe in OnDeactivateAsync. Activations without a matching
        // deactivation would attach the handler again and run Validate once per attachment.
        SelectedDefinitionVm.ErrorsChanged += OnSelectedDefinitionVmErrorsChanged;

        // A null camera list and an empty one are both rejected, so ShowCalibrationImages always
        // receives at least one camera.
        var cameraInfos = SharedData.ConfigurationStep.SelectedCameraInfo
            ?? throw new InvalidOperationException("CameraIds must be specified at this point.");
        if(cameraInfos.Count == 0)
            throw new InvalidOperationException("At least one camera must be selected.");


        // Only the initializing activation calls InitializeAsync. Images are reloaded on every
        // activation.
        if (initialize)
        {
            await SelectedDefinitionVm.InitializeAsync(SharedData.ConfigurationStep, null, null, null).ConfigureAwait(true);
        }
        await ShowCalibrationImages(cameraInfos).ConfigureAwait(true);
    }

    protected override Task OnDeactivateAsync(bool commit)
    {
        if(SelectedDefinitionVm is null)
            throw new InvalidOperationException("Calibration Definition VM must be specified.");

        SelectedDefinitionVm.ErrorsChanged -= OnSelectedDefinitionVmErrorsChanged;

        return Task.CompletedTask;
    }

    protected override bool IsResetAoiRequired => false;

    protected override RequiredSynchronizationStatus RequiredSynchronizationStatus => RequiredSynchronizationStatus.None;

    /// <summary>
    /// An empty list means this step asks the base class for no camera ids.
    /// </summary>
    protected override Task<IReadOnlyList<string>> GetAllRequestedCameraIds()
    {
        return Task.FromResult<IReadOnlyList<string>>(new List<string>());
    }

    protected override string GetValidationErrors()
    {
        return SelectedDefinitionVm?.GetValidationErrors();
    }

    protected override bool ConfirmDiscard => SelectedDefinitionVm?.ConfirmDiscard ?? false;

    private async Task ShowCalibrationImages(IReadOnlyList<CameraInfoDto> cameraInfos)
    {
        if (SelectedDefinitionVm is null)
            throw new InvalidOperationException("Calibration Definition VM must be specified.");

        // The list is disposed right after SetCalibrationImages returns, so the receiving view
        // model cannot rely on this list staying alive afterwards.
        var images = new DisposableList<ImageB>();
        foreach (var cameraInfo in cameraInfos)
        {
            var cameraId = cameraInfo.CameraId;
            var image = await Mediator.Send(new LoadImageFromFile(cameraId)).ConfigureAwait(true);
            images.Add(image);
        }
        SelectedDefinitionVm.SetCalibrationImages(images);
        images.Dispose();
    }

    /// <summary>
    /// Any error change in the selected definition view model reruns step validation, which reads
    /// GetValidationErrors below.
    /// </summary>
    private void OnSelectedDefinitionVmErrorsChanged(object sender, EventArgs e)
    {
        Validate();
    }

    public override void Cleanup()
    {
        // Only the currently selected definition view model is cleaned up; the other three
        // injected ones are not touched here.
        SelectedDefinitionVm?.Cleanup();
    }

    private readonly OfflineCalibScaleAndOrientationDefinitionVm _scaleAndOrientationDefinitionVm;
    private readonly OfflineCalibScaleOnlyDefinitionVm _scaleOnlyDefinitionVm;
    private readonly OfflineCalibGridDefinitionVm _gridDefinitionVm;
    private readonly OfflineCalibPerspectiveDefinitionVm _perspectiveDefinitionVm;
    private IOfflineCalibDefinitionVm _selectedDefinitionVm;
}
