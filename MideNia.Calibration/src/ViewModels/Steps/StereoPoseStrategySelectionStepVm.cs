/*
 * Holds the user's primary and secondary strategy choice for stereo pose calibration and registers
 * itself in the shared wizard data so later steps can read it. The step does nothing on activation
 * or deactivation, requests no cameras and never reports validation errors. SelectedStrategyInfo
 * turns the primary choice into descriptive resource text.
 */
using MideNia.Calibration.Resources;
using MideNia.Common.Wizard;
using MediatR;
using Utils.Wpf.Ui.Dialogs;

namespace MideNia.Calibration.ViewModels.Steps;

public class StereoPoseStrategySelectionStepVm
    : StepperWizardPageViewModel<SharedStereoCalibrationWizardData>,
        IStereoPoseStrategySelectionStepVm
{
    public StereoPoseStrategySelectionStepVm(
        StepperWizardSharedDataLocator dataLocator,
        IDialogService dialogService,
        IMediator mediator
    )
        : base(dataLocator, dialogService, mediator)
    {
        SharedData.StereoPoseStrategySelectionStep = this;
    }

    protected override bool ConfirmDiscard => false;
    protected override bool IsResetAoiRequired => false;
    protected override RequiredSynchronizationStatus RequiredSynchronizationStatus =>
        RequiredSynchronizationStatus.None;

    /// <summary>
    /// SelectedStrategyInfo is derived from this value, so it is notified alongside it. Setting the
    /// same value raises nothing.
    /// </summary>
    public StereoPose3dCalibrationStrategyPrimary SelectedStrategyPrimary
    {
        get;
        set
        {
            if (field == value)
            {
                return;
            }

            field = value;
            OnPropertyChanged(nameof(SelectedStrategyInfo));
            OnPropertyChanged();
        }
    }
    public StereoPose3dCalibrationStrategySecondary SelectedStrategySecondary
    {
        get;
        set
        {
            if (field == value)
            {
                return;
            }

            field = value;
            OnPropertyChanged();
        }
    }

    /// <summary>
    /// Only the two known primary strategies have text. Any other value throws
    /// ArgumentOutOfRangeException when the property is read.
    /// </summary>
    public string SelectedStrategyInfo
    {
        get
        {
            return SelectedStrategyPrimary switch
            {
                StereoPose3dCalibrationStrategyPrimary.HighPrecisionCalibration => Strings.StereoPoseHighPrecisionCalibrationInfo,
                StereoPose3dCalibrationStrategyPrimary.SingleGridPosition => Strings.StereoPoseSingleGridPositionInfo,
                _ => throw new ArgumentOutOfRangeException(nameof(SelectedStrategyPrimary)),
            };
        }
    }

    protected override Task OnActivateAsync(bool initialize) => Task.CompletedTask;
    protected override Task OnDeactivateAsync(bool commit) => Task.CompletedTask;
    /// <summary>
    /// An empty list means this step asks for no cameras.
    /// </summary>
    protected override Task<IReadOnlyList<string>> GetAllRequestedCameraIds() => Task.FromResult<IReadOnlyList<string>>([]);
    protected override string GetValidationErrors() => string.Empty;
    /// <summary>
    /// Cleanup restores high-precision calibration with multiple grid positions. The setters raise
    /// notifications only for values that actually change.
    /// </summary>
    public override void Cleanup()
    {
        SelectedStrategyPrimary = StereoPose3dCalibrationStrategyPrimary.HighPrecisionCalibration;
        SelectedStrategySecondary = StereoPose3dCalibrationStrategySecondary.MultipleGridPositions;
    }

}
