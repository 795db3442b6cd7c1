/*
 * Hosts one of two composite adjustment view models as the adjustment page of the method
 * recalibration wizard, chosen by SharedData.IsModificationOfCoordinateSystem: the
 * coordinate-system-only variant when it is true, the full variant otherwise.
 * SelectOperationalMode sets SelectedAdjustmentVm, and its setter also stores the choice in
 * SharedData.AdjustmentStep. On the first activation the matching child is initialized from the
 * shared wizard data. After that, activation, deactivation, validation and cleanup are forwarded
 * to the selected child. Those members use SelectedAdjustmentVm without a null check, so
 * SelectOperationalMode must have run before any of them.
 */
using MideNia.Calibration.ViewModels.Steps;
using MideNia.Common.Controls.ViewModel;
using MideNia.Common.Wizard;
using MideNia.PostProcess.Resources;
using MediatR;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Utils.Wpf.Ui.Dialogs;

namespace MideNia.PostProcess.ViewModels.Steps
{
    public class MethodRecalibrationAdjustmentStepVm :
        StepperWizardPageViewModel<SharedMethodRecalibrationWizardData>,
        IMethodRecalibrationAdjustmentStepVm
    {
        private ICalibCompositeAdjustmentVm _selectedAdjustmentVm;

        public MethodRecalibrationAdjustmentStepVm(StepperWizardSharedDataLocator dataLocator,
                                                   IDialogService dialogService,
                                                   IMediator mediator,
                                                   RecalibFullCompositeAdjustmentVm recalibFullCompositeAdjustmentVm,
                                                   RecalibCsOnlyCompositeAdjustmentVm recalibCsOnlyCompositeAdjustmentVm) :
            base(dataLocator, dialogService, mediator)
        {
            // Both child view models are required up front because either may become the selected
            // one.
            RecalibFullCompositeAdjustmentVm = recalibFullCompositeAdjustmentVm ?? throw new ArgumentNullException(nameof(recalibFullCompositeAdjustmentVm));
            RecalibCsOnlyCompositeAdjustmentVm = recalibCsOnlyCompositeAdjustmentVm ?? throw new ArgumentNullException(nameof(recalibCsOnlyCompositeAdjustmentVm));
        }

        public ICalibCompositeAdjustmentVm SelectedAdjustmentVm
        {
            get => _selectedAdjustmentVm;
            private set
            {
                // Assigning the same instance again returns early, so no change notifications fire
                // and shared data is not rewritten.
                if (Equals(_selectedAdjustmentVm, value))
                {
                    return;
                }

                _selectedAdjustmentVm = value;
                // Both mode flags are derived from the selection, so they are raised again along
                // with it.
                OnPropertyChanged(nameof(IsFullAdjustmentModeSelected));
                OnPropertyChanged(nameof(IsCsOnlyAdjustmentModeSelected));
                OnPropertyChanged(nameof(SelectedAdjustmentVm));

                // The selection is mirrored into shared wizard data, including the null set by
                // Cleanup.
                SharedData.AdjustmentStep = value;
            }
        }

        public RecalibFullCompositeAdjustmentVm RecalibFullCompositeAdjustmentVm { get; }
        public RecalibCsOnlyCompositeAdjustmentVm RecalibCsOnlyCompositeAdjustmentVm { get; }

        /// <summary>
        /// Compares against the two owned instances; both flags are false while nothing is
        /// selected.
        /// </summary>
        public bool IsFullAdjustmentModeSelected => SelectedAdjustmentVm == RecalibFullCompositeAdjustmentVm;
        public bool IsCsOnlyAdjustmentModeSelected => SelectedAdjustmentVm == RecalibCsOnlyCompositeAdjustmentVm;

        /// <summary>
        /// Always reports that discarding this page needs confirmation, whatever state the child is
        /// in.
        /// </summary>
        protected override bool ConfirmDiscard => true;

        protected override bool IsResetAoiRequired => false;

        protected override RequiredSynchronizationStatus RequiredSynchronizationStatus => RequiredSynchronizationStatus.None;

        protected override void SelectOperationalMode()
        {
            // Example: with IsModificationOfCoordinateSystem true the CS-only child is selected
            // and IsCsOnlyAdjustmentModeSelected becomes true; with false the full child is
            // selected instead.
            SelectedAdjustmentVm = SharedData.IsModificationOfCoordinateSystem ? RecalibCsOnlyCompositeAdjustmentVm : RecalibFullCompositeAdjustmentVm;
        }

        protected override async Task OnActivateAsync(bool initialize)
        {
            if (initialize == true)
            {
                // Branches on the same flag as SelectOperationalMode, so the child initialized
                // here is the selected one, as long as the flag has not changed in between.
                if (SharedData.IsModificationOfCoordinateSystem == true)
                {
                    await RecalibCsOnlyCompositeAdjustmentVm.Initialize(SharedData.CalibrationName,
                                                                        SharedData.MethodName,
                                                                        SharedData.RecordName,
                                                                        SharedData.FrameIndex,
                                                                        SharedData.AoIs,
                                                                        SharedData.CorrespondenceFinderOptions,
                                                                        SharedData.StereoEstimates,
                                                                        SharedData.CameraRotation).ConfigureAwait(true);
                }
                else
                {
                    // The full variant takes PoseDefinitionStep, which the camera pose step stores
                    // in shared data when it is constructed.
                    await RecalibFullCompositeAdjustmentVm.Initialize(SharedData.CalibrationName,
                                                                      SharedData.MethodName,
                                                                      SharedData.RecordName,
                                                                      SharedData.FrameIndex,
                                                                      SharedData.AoIs,
                                                                      SharedData.PoseDefinitionStep).ConfigureAwait(true);
                }
            }

            // Runs on every activation; IsActivated is set only after the child's own activation
            // has completed.
            await SelectedAdjustmentVm.OnActivateAsync().ConfigureAwait(true);
            SelectedAdjustmentVm.IsActivated = true;
        }

        protected override async Task OnDeactivateAsync(bool commit)
        {
            // Reverse of the activation order: the flag is cleared before the child deactivates.
            SelectedAdjustmentVm.IsActivated = false;
            await SelectedAdjustmentVm.OnDeactivateAsync().ConfigureAwait(true);
        }

        protected override Task<IReadOnlyList<string>> GetAllRequestedCameraIds()
        {
            // In RecalibAdjustmentStepVM, the current camera selection is not stored in any specific field but is maintained directly
            // by UI/Measurands controls. As such, the recalibration step is unable to find this information.
            // Therefore, we do not pass any requested camera ids, even though they optionally can be specified
            // to speed up broker queries.

            return Task.FromResult<IReadOnlyList<string>>(new List<string>());
        }

        protected override string GetValidationErrors()
        {
            return SelectedAdjustmentVm.GetValidationErrors();
        }

        public override void Cleanup()
        {
            SelectedAdjustmentVm.Cleanup();
            // Clearing the selection through the setter also raises the mode notifications and
            // resets SharedData.AdjustmentStep to null.
            SelectedAdjustmentVm = null;
        }
    }
}
