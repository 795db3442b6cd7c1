/*
 * Wizard page for the offline calibration definition step. On activation it picks one of three
 * injected definition view models from the calibration type chosen in the configuration step,
 * publishes it as SharedData.DefinitionStep, and forwards its ErrorsChanged events to this page's
 * validation. When initialize is true it first loads camera models and initializes the chosen view
 * model. On every activation it then loads one image per selected camera from file and hands them
 * over. Deactivation removes the error handler again, so activations and deactivations must
 * alternate or handlers accumulate.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Privenex.Application.Requests.Calibration.Dtos;
using MideNia.Calibration.ViewModels.Steps;
using MideNia.Common.Wizard;
using GalriNor.Types.Grid;
using GalriNor.Types.Utilities;
using MediatR;
using Utils.Wpf.Ui.Dialogs;

namespace MideNia.PostProcess.ViewModels.Steps;

public class OfflineMethodCalibDefinitionStepVmLegacy : StepperWizardPageViewModel<SharedOfflineMethod2dWizardDataLegacy>, IOfflineMethodCalibDefinitionStepVmLegacy
{
    #region Fields
    private readonly OfflineCalibScaleAndOrientationDefinitionVmLegacy _scaleAndOrientationDefinitionVm;
    private readonly OfflineCalibGridDefinitionVmLegacy _gridDefinitionVm;
    private readonly OfflineCalibPerspectiveDefinitionVmLegacy _perspectiveDefinitionVm;
    /// <summary>
    /// Null until the first activation. Whatever it points to also receives validation, discard and
    /// cleanup calls from this page.
    /// </summary>
    private IOfflineCalibDefinitionVmLegacy _selectedDefinitionVm;

    #endregion Fields

    #region Constructors

    /// <inheritdoc />
    public OfflineMethodCalibDefinitionStepVmLegacy(
        StepperWizardSharedDataLocator dataLocator
        , OfflineCalibScaleAndOrientationDefinitionVmLegacy scaleAndOrientationDefinitionVm
        , OfflineCalibGridDefinitionVmLegacy gridDefinitionVm
        , OfflineCalibPerspectiveDefinitionVmLegacy perspectiveDefinitionVm,
        IDialogService dialogService, 
        IMediator mediator)
        : base(dataLocator, dialogService, mediator)
    {
        _scaleAndOrientationDefinitionVm = scaleAndOrientationDefinitionVm ?? throw new ArgumentNullException(nameof(scaleAndOrientationDefinitionVm));
        _gridDefinitionVm = gridDefinitionVm ?? throw new ArgumentNullException(nameof(gridDefinitionVm));
        _perspectiveDefinitionVm = perspectiveDefinitionVm ?? throw new ArgumentNullException(nameof(perspectiveDefinitionVm));
    }

    #endregion Constructors

    #region Properties

    /// <inheritdoc />
    public IOfflineCalibDefinitionVmLegacy SelectedDefinitionVm
    {
        get => _selectedDefinitionVm;
        private set
        {
            if(Equals(_selectedDefinitionVm, value))
            {
                return;
            }

            _selectedDefinitionVm = value;
            OnPropertyChanged(nameof(ConfirmDiscard));
            OnPropertyChanged(nameof(SelectedDefinitionVm));
            // Because setting the same instance returns early, SharedData.DefinitionStep is
            // written only when the selection actually changes.
            SharedData.DefinitionStep = value;
        }
    }

    #endregion Properties

    #region Methods

    /// <inheritdoc />
    protected override async Task OnActivateAsync(bool initialize)
    {
        if(SharedData.ConfigurationStep == null)
        {
            throw new ArgumentNullException(nameof(SharedData.ConfigurationStep));
        }

        // Example: FullWithGrid selects the grid view model, whose initialization also runs grid
        // detection. Any other unlisted enum value throws.
        SelectedDefinitionVm = SharedData.ConfigurationStep.SelectedCalibrationType switch
        {
            CalibrationTypeLegacy.FullWithGrid => _gridDefinitionVm,
            CalibrationTypeLegacy.Perspective => _perspectiveDefinitionVm,
            CalibrationTypeLegacy.ScaleAndOrientation => _scaleAndOrientationDefinitionVm,
            _ => throw new ArgumentOutOfRangeException()
        };
        // Each activation adds a handler that OnDeactivateAsync removes, so this page revalidates
        // whenever the definition view model reports changed errors.
        SelectedDefinitionVm.ErrorsChanged += OnSelectedDefinitionVmErrorsChanged;
        
        // An empty list is rejected as well as a null one, because each selected camera supplies
        // one calibration image below.
        var cameraInfos = SharedData.ConfigurationStep.SelectedCameraInfo ?? throw new InvalidOperationException($"{nameof(CameraInfoDto.CameraId)}s must be specified at this point.");
        if(cameraInfos.Count == 0)
        {
            throw new InvalidOperationException("At least one camera must be selected.");
        }

        // Camera models are loaded only when initializing. Later activations reuse the view
        // model's existing state and only reload the images.
        if(initialize)
        {
            var cameraModels = await SharedData.ConfigurationStep.LoadCameraModelsAsync();
            await SelectedDefinitionVm.InitializeAsync(SharedData.ConfigurationStep, cameraModels, null).ConfigureAwait(true);
        }

        await ShowCalibrationImages(cameraInfos).ConfigureAwait(true);
    }

    /// <inheritdoc />
    protected override Task OnDeactivateAsync(bool commit)
    {
        if(SelectedDefinitionVm == null)
        {
            throw new InvalidOperationException("Calibration Definition VM must be specified.");
        }

        SelectedDefinitionVm.ErrorsChanged -= OnSelectedDefinitionVmErrorsChanged;

        return Task.CompletedTask;
    }

    /// <inheritdoc />
    protected override bool IsResetAoiRequired => false;

    /// <inheritdoc />
    protected override RequiredSynchronizationStatus RequiredSynchronizationStatus => RequiredSynchronizationStatus.None;

    /// <inheritdoc />
    protected override Task<IReadOnlyList<string>> GetAllRequestedCameraIds()
    {
        // No camera ids are requested here. Images for this step come from files through
        // ShowCalibrationImages.
        return Task.FromResult<IReadOnlyList<string>>(new List<string>());
    }

    /// <inheritdoc />
    protected override string GetValidationErrors()
    {
        // Null when no view model has been selected yet.
        return SelectedDefinitionVm?.GetValidationErrors();
    }

    /// <summary>
    /// Specifies that confirm should be asked on discard if this ViewModel has not already applied its content.
    /// </summary>
    protected override bool ConfirmDiscard => SelectedDefinitionVm?.ConfirmDiscard ?? false;

    private async Task ShowCalibrationImages(IEnumerable<CameraInfoDto> cameraInfos)
    {
        if(SelectedDefinitionVm == null)
        {
            throw new InvalidOperationException("Calibration Definition VM must be specified.");
        }

        // Images load one camera at a time in the order of cameraInfos, so image order matches
        // camera selection order.
        var images = new DisposableList<ImageB>();
        foreach(var cameraInfo in cameraInfos)
        {
            var cameraId = cameraInfo.CameraId;
            var image = await Mediator.Send(new Privenex.Application.Requests.Cameras.Queries.LoadImageFromFile(cameraId)).ConfigureAwait(true);
            images.Add(image);
        }

        // The definition view model either shows the images at once or keeps its own retained
        // copy, so this list is disposed right after the handover.
        SelectedDefinitionVm.SetCalibrationImages(images);
        images.Dispose();
    }

    private void OnSelectedDefinitionVmErrorsChanged(object sender, EventArgs e)
    {
        Validate();
    }

    /// <inheritdoc />
    public override void Cleanup()
    {
        // Only the selected view model is cleaned up; the two unselected ones are left untouched.
        SelectedDefinitionVm?.Cleanup();
    }

    #endregion Methods
}
