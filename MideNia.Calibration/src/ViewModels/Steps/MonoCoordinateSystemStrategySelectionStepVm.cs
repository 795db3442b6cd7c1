using MideNia.Calibration.Resources;
using MideNia.Common.Options;
using MideNia.Common.Wizard;
using MediatR;
using System;
using System.Collections.Generic;
using Utils.Wpf.Ui.Dialogs;

namespace MideNia.Calibration.ViewModels.Steps
{
    /// <summary>
    /// Represents a view model for the 2D calibration wizard page for coordinate system strategy selection.
    /// </summary>
    public class MonoCoordinateSystemStrategySelectionStepVm : StepperWizardPageViewModel<SharedCalibration2dWizardData>, IMonoCoordinateSystemStrategySelectionStepVm
    {
        /// <summary>
        /// Defaults to grid detection from the top-left position. None would select the manual
        /// strategy in the next step.
        /// </summary>
        private GridPosition _selectedStrategy = GridPosition.GridOnSample;
        /// <summary>
        /// Gets or sets the selected coordinate system strategy
        /// </summary>
        public GridPosition SelectedStrategy
        {
            get => _selectedStrategy;
            set
            {
                if (_selectedStrategy == value) return;

                _selectedStrategy = value;
                // SelectedStrategyInfo is computed from SelectedStrategy, so it is notified here
                // as well.
                OnPropertyChanged(nameof(SelectedStrategyInfo)); // Depends on SelectedStrategy
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// Gets descriptive information for the selected strategy
        /// </summary>
        public string SelectedStrategyInfo =>
            SelectedStrategy == GridPosition.NoGrid
            ? Strings.ManualCoordinateSystemMsg
            : Strings.DetectCoordinateSystemFromGrid;

        /// <summary>
        /// Initializes a new instance of <see cref="MonoCoordinateSystemStrategySelectionStepVm"/>
        /// </summary>
        public MonoCoordinateSystemStrategySelectionStepVm(
            IDialogService dialogService,
            IMediator mediator,
            StepperWizardSharedDataLocator dataLocator)
            : base(dataLocator, dialogService, mediator)
        {
            SharedData.CoordinateSystemStrategySelectionStep = this;
        }

        protected override bool IsResetAoiRequired => false;

        protected override bool ConfirmDiscard => false;

        protected override RequiredSynchronizationStatus RequiredSynchronizationStatus => RequiredSynchronizationStatus.None;

        /// <inheritdoc />
        protected override System.Threading.Tasks.Task OnActivateAsync(bool initialize)
        {
            //
            // There is nothing to activate for this step. It is defacto separator for UI.
            //

            return System.Threading.Tasks.Task.CompletedTask;
        }

        /// <inheritdoc />
        protected override System.Threading.Tasks.Task OnDeactivateAsync(bool commit)
        {
            return System.Threading.Tasks.Task.CompletedTask;
        }

        protected override System.Threading.Tasks.Task<IReadOnlyList<string>> GetAllRequestedCameraIds()
        {
            // This page shows no images, so it requests no cameras.
            return System.Threading.Tasks.Task.FromResult<IReadOnlyList<string>>(Array.Empty<string>());
            
        }

        protected override string? GetValidationErrors()
        {
            return null;
        }

        #region Cleanup

        /// <summary>
        /// Cleanups the page view model
        /// </summary>
        public override void Cleanup()
        {
            // Restores the default, so a new wizard run starts with grid detection selected.
            SelectedStrategy = GridPosition.GridOnSample;
        }

        #endregion
    }
}
