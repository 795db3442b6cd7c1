/*
 * A stereo calibration wizard step that picks whether the 3D coordinate system comes from a
 * calibration grid on the sample or is set manually. The constructor registers the step in the
 * shared wizard data so other steps can read its choice. On first activation the default is
 * derived from the stereo pose step's secondary strategy, so that step and the camera selection
 * step must already be registered. The step requests no cameras and reports no validation errors.
 */
namespace MideNia.Calibration.ViewModels.Steps;

using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using MideNia.Calibration.Resources;
using MideNia.Common.Options;
using MideNia.Common.Wizard;
using MediatR;
using Utils.Logger;
using Utils.Wpf.Ui.Dialogs;

public class StereoCoordinateSystemStrategyStepVm : StepperWizardPageViewModel<SharedStereoCalibrationWizardData>, IStereoCoordinateSystemStrategyStepVm
{
    private GridPosition gridPosition;

    public StereoCoordinateSystemStrategyStepVm(
      StepperWizardSharedDataLocator dataLocator,
      IDialogService dialogService,
      IMediator mediator)
      : base(dataLocator, dialogService, mediator)
    {
      // Registration happens at construction, before any activation, so later steps can reach this
      // instance.
      this.SharedData.CoordinateSystemStrategySelectionStep = this;
    }

    protected override bool ConfirmDiscard => false;

    protected override bool IsResetAoiRequired => false;

    protected override RequiredSynchronizationStatus RequiredSynchronizationStatus => RequiredSynchronizationStatus.None;

    public GridPosition SelectedStrategy
    {
      get => gridPosition;
      set
      {
        if (gridPosition == value)
        {
          return;
        }

        gridPosition = value;

        // SelectedStrategyInfo is derived from this value, so its change is raised too.
        OnPropertyChanged(nameof(SelectedStrategyInfo));
        OnPropertyChanged();
      }
    }

    public string? SelectedStrategyInfo => SelectedStrategy == GridPosition.NoGrid
      ? Strings.CoordinateSystem3dManualInfo
      : Strings.CoordinateSystem3dCalibrationGridInfo;

    protected override Task OnActivateAsync(bool initialize)
    {
      // Re-entering the step keeps the user's current choice.
      if (!initialize)
      {
        return Task.CompletedTask;
      }

      if (SharedData.CameraSelectionStep == null)
      {
        throw new ArgumentNullException(nameof(SharedData.CameraSelectionStep));
      }

      if (SharedData.StereoPoseStrategySelectionStep == null)
      {
        throw new ArgumentNullException(nameof(SharedData.StereoPoseStrategySelectionStep));
      }

      // Matching-point poses have no grid to define axes, so they default to the manual strategy;
      // every other secondary strategy defaults to the grid on the sample.
      SelectedStrategy = SharedData.StereoPoseStrategySelectionStep.SelectedStrategySecondary == StereoPose3dCalibrationStrategySecondary.MatchingPoints
         ? GridPosition.NoGrid
         : GridPosition.GridOnSample;

      return Task.CompletedTask;
    }

    protected override Task OnDeactivateAsync(bool commit)
    {
      return Task.CompletedTask;
    }

    protected override Task<IReadOnlyList<string>> GetAllRequestedCameraIds()
    {
      return Task.FromResult<IReadOnlyList<string>>(Array.Empty<string>());
    }

    protected override string GetValidationErrors()
    {
      return string.Empty;
    }

    public override void Cleanup()
    {
    }
}
