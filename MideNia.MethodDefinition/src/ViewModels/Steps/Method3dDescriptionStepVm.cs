/*
 * Backs the description step of the 3D method wizard. It registers itself in the shared wizard
 * data, holds the correspondence finding mode together with its derived flag and tooltip, checks
 * the specimen diameter in cylindrical mode, and builds the 3D method config DTO from the entered
 * values. Calibration lists, calibration details and existing method names come from mediator
 * queries. When the 3D matching feature is not licensed, activation forces planar mode, and a
 * later switch to regular mode shows an info dialog and reverts to planar.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Threading.Tasks;
using Privenex.Application.Requests.Calibration.Dtos;
using Privenex.Application.Requests.Calibration.Queries;
using Privenex.Application.Requests.Common.Dtos;
using Privenex.Application.Requests.Methods.Dtos;
using Privenex.Application.Requests.Methods.Queries;
using MideNia.Common.Resources;
using Sentinel.Licensing;
using MediatR;
using Utils.Logger;
using Utils.Wpf.Ui.Dialogs;
using Privenex.WpfUtils.Resources;
using Privenex.WpfUtils.Tasks;
using MideNia.Common.Wizard;

namespace MideNia.MethodDefinition.ViewModels.Steps
{
    public class Method3dDescriptionStepVm : MethodDescriptionStepVm<SharedMethod3dWizardData>, IMethod3dDescriptionStepVm
    {
        private readonly ILicenseManager _licenseManager;
        private CorrespondenceFindingModeDto _correspondenceFindingMode;

        public Method3dDescriptionStepVm(IDialogService dialogService, ILicenseManager licenseManager,
            IMediator mediator, StepperWizardSharedDataLocator dataLocator) : base(dialogService, mediator, dataLocator)
        {
            _licenseManager = licenseManager ?? throw new ArgumentNullException(nameof(licenseManager));

            // Registering in the constructor lets later steps, such as camera setup, read the
            // selected calibration and mode through SharedData.DescriptionStep.
            SharedData.DescriptionStep = this;
        }

        public CorrespondenceFindingModeDto CorrespondenceFindingMode
        {
            get => _correspondenceFindingMode;
            set
            {
                // An equal value returns early, so no notifications fire and the license check
                // below does not run again.
                if (_correspondenceFindingMode == value)
                {
                    return;
                }

                _correspondenceFindingMode = value;
                // The dependent flag and tooltip are raised together with the mode itself so that
                // their bindings refresh.
                OnPropertyChanged(nameof(UseRegularCorrespondenceFindingMode));
                OnPropertyChanged(nameof(CorrespondenceFindingModeInfo));
                OnPropertyChanged(nameof(CorrespondenceFindingMode));

                // Specimen diameter in the dialog with the specific measuring point shouldn't be used to prevent mistakes.
                if (value == CorrespondenceFindingModeDto.Cylindrical)
                {
                    // Cylindrical mode pins the offset type to the distance to the measuring
                    // plane, and GetValidationErrors then treats that distance as the specimen
                    // diameter.
                    PlaneOffsetType = PlaneOffsetTypeDto.DistanceToMeasuringPlane;
                }

                // The setter returns before the license dialog finishes; any exception from the
                // check is passed to the logger.
                OnFindingModeChangedAsync().WithLogger(Log);
            }
        }

        public bool UseRegularCorrespondenceFindingMode =>
            CorrespondenceFindingMode == CorrespondenceFindingModeDto.Regular;

        public string CorrespondenceFindingModeInfo
        {
            get
            {
                // A value outside the three handled modes throws when the tooltip is read.
                return CorrespondenceFindingMode switch
                {
                    CorrespondenceFindingModeDto.Regular => Common.Resources.Strings.CorrespondenceFindingModeRegularTooltip,
                    CorrespondenceFindingModeDto.Planar => Common.Resources.Strings.CorrespondenceFindingModePlanarTooltip,
                    CorrespondenceFindingModeDto.Cylindrical => Common.Resources.Strings.CorrespondenceFindingModeCylindricalTooltip,
                    _ => throw new ArgumentOutOfRangeException()
                };
            }
        }

        protected override string GetValidationErrors()
        {
            // Only cylindrical mode adds a check; the other modes return the base errors
            // unchanged.
            if (CorrespondenceFindingMode != CorrespondenceFindingModeDto.Cylindrical)
                return base.GetValidationErrors();

            var sb = new StringBuilder(base.GetValidationErrors());

            // A distance of exactly 0 counts as an undefined diameter. For example, an empty base
            // result plus this check yields only the diameter message followed by a newline.
            if (DistanceToMeasuringPlane == 0)
            {
                sb.AppendLine(MethodDefinition.Resources.Strings.SpecimenDiameterMustBeDefined);
            }

            return sb.ToString();
        }

        public override MethodConfigDtoBase CreateDto()
        {
            // Both checks throw with a localized message rather than build a DTO that lacks a name
            // or a calibration.
            if (MethodName == null)
                throw new InvalidOperationException(MethodDefinition.Resources.Strings.MethodNameNotEntered);

            if (SelectedCalibrationFileInfo == null)
                throw new InvalidOperationException(MethodDefinition.Resources.Strings.CalibrationNotSelected);

            var result = new Method3dConfigDto
            {
                MethodName = MethodName,
                CalibrationName = SelectedCalibrationFileInfo.Name,
                DistanceToMeasuringPlane = DistanceToMeasuringPlane,
                PlaneOffsetType = PlaneOffsetType,
                CorrespondenceFindingMode = CorrespondenceFindingMode,
                MethodNotes = MethodNotes
            };

            return result;
        }

        protected override async Task<List<FileInfoDto>> GetAvailableCalibrationFileInfos()
        {
            return await Mediator.Send(new GetAllCalibrationFileInfos3D(false, true, false)).ConfigureAwait(true);
        }

        protected override async Task<CalibrationFileInfoDto> GetCameraCalibrationInfo(string calibrationName)
        {
            return (await Mediator.Send(new GetCameraCalibrationFileInfo3D(calibrationName, false, false))
                .ConfigureAwait(true))!;
        }

        protected override async Task<IReadOnlyList<string>> GetExistingMethodNames()
        {
            return await Mediator.Send(new GetAllExistingMethodNames(true)).ConfigureAwait(true);
        }

        protected override async Task OnActivateAsync(bool initialize)
        {
            await base.OnActivateAsync(initialize).ConfigureAwait(true);

            // This runs after the base activation. Setting Planar goes through the setter, so
            // notifications fire, and OnFindingModeChangedAsync does nothing for Planar.
            if (!_licenseManager.IsFeatureAvailable(Feature.Use3DMatchingAlgorithm))
            {
                CorrespondenceFindingMode = CorrespondenceFindingModeDto.Planar;
            }
        }

        public override void Cleanup()
        {
            base.Cleanup();
            // The reset goes through the setter. If the mode was not already Regular and the
            // feature is unlicensed, OnFindingModeChangedAsync shows the info dialog and reverts
            // the mode to Planar.
            CorrespondenceFindingMode = CorrespondenceFindingModeDto.Regular;
        }

        private async Task OnFindingModeChangedAsync()
        {
            if (CorrespondenceFindingMode == CorrespondenceFindingModeDto.Regular && !_licenseManager.IsFeatureAvailable(Feature.Use3DMatchingAlgorithm))
            {
                await DialogService.ShowInfo(Privenex.WpfUtils.Resources.Strings.Error,
                    Common.Resources.Strings.RegularFindingModeIsNotSupportedByLicense).ConfigureAwait(true);

                // Prevents exception if property change requires user to use regular mode without the prerequisite
                _correspondenceFindingMode = CorrespondenceFindingModeDto.Planar;
                OnPropertyChanged(nameof(CorrespondenceFindingMode));
                OnPropertyChanged(nameof(UseRegularCorrespondenceFindingMode));
                OnPropertyChanged(nameof(CorrespondenceFindingModeInfo));
            }
        }
    }
}
