/*
 * Runs the 3D calibration step in which the adjustment method is chosen: whether to use the
 * default coordinate system, and the grid position. On construction it puts itself into the shared
 * wizard data, so that data holds a reference to this live instance rather than a copy. On every
 * activation it recomputes whether the default coordinate system may be offered, using the shared
 * data and the license. It requests no cameras, needs no synchronization, reports no validation
 * errors and stores nothing on deactivation.
 */
using Sentinel.Licensing;
using System.Collections.Generic;
using System.Threading.Tasks;
using MideNia.Common.Wizard;
using MediatR;
using Utils.Wpf.Ui.Dialogs;
using MideNia.Common.Options;

namespace MideNia.Calibration.ViewModels.Steps
{
    public class Calib3dAdjustmentMethodStepVm
        : StepperWizardPageViewModel<Shared3dCalibrationWizardData>, ICalib3dAdjustmentMethodStepVm
    {
        private readonly ILicenseManager _licenseManager;

        public Calib3dAdjustmentMethodStepVm(StepperWizardSharedDataLocator dataLocator, IDialogService dialogService,
            IMediator mediator, ILicenseManager licenseManager)
            : base(dataLocator, dialogService, mediator)
        {
            _licenseManager = licenseManager;

            // Nothing is copied when the step is left, so values read through this reference are
            // always the step's current ones.
            SharedData.AdjustmentMethodStepVm = this;
        }

        protected override bool IsResetAoiRequired => false;

        protected override bool ConfirmDiscard => false;

        private bool _useDefaultCoordinateSystem;

        public bool UseDefaultCoordinateSystem
        {
            get => _useDefaultCoordinateSystem;
            set
            {
                if (_useDefaultCoordinateSystem == value)
                {
                    return;
                }

                _useDefaultCoordinateSystem = value;
                OnPropertyChanged(nameof(UseDefaultCoordinateSystem));
            }
        }

        private bool _canUseDefaultCoordinateSystem;

        public bool CanUseDefaultCoordinateSystem
        {
            get => _canUseDefaultCoordinateSystem;
            private set
            {
                if (_canUseDefaultCoordinateSystem == value)
                {
                    return;
                }

                _canUseDefaultCoordinateSystem = value;
                OnPropertyChanged(nameof(CanUseDefaultCoordinateSystem));
            }
        }

        private GridPosition _gridPosition;

        public GridPosition GridPosition
        {
            get => _gridPosition;
            set
            {
                if (_gridPosition == value)
                {
                    return;
                }

                _gridPosition = value;
                OnPropertyChanged(nameof(GridPosition));
            }
        }

        /// <summary>
        /// Recomputed on every activation, not only the first, so a change in the modification flag
        /// or the license is reflected whenever the step is shown again.
        /// </summary>
        protected override Task OnActivateAsync(bool initialize)
        {
            // Default coordinate system can be used only when the coordinate system is not being modified and only when full Privenex 3D license is available.
            CanUseDefaultCoordinateSystem = !SharedData.IsModificationOfCoordinateSystem &&
                                            _licenseManager.IsFeatureAvailable(Feature.Calibration_Privenex3D);
            return Task.CompletedTask;
        }

        protected override Task OnDeactivateAsync(bool commit)
        {
            // Do nothing on deactivation.
            return Task.CompletedTask;
        }

        protected override RequiredSynchronizationStatus RequiredSynchronizationStatus =>
            RequiredSynchronizationStatus.None;

        /// <summary>
        /// An empty list means this step requests no cameras.
        /// </summary>
        protected override Task<IReadOnlyList<string>> GetAllRequestedCameraIds()
        {
            return Task.FromResult<IReadOnlyList<string>>(new string[0]);
        }

        protected override string GetValidationErrors()
        {
            // Nothing has to be checked...
            return null;
        }

        /// <summary>
        /// Resets only the coordinate-system choice; GridPosition keeps its value, and
        /// CanUseDefaultCoordinateSystem is recomputed on the next activation.
        /// </summary>
        public override void Cleanup()
        {
            UseDefaultCoordinateSystem = false;
        }
    }
}
