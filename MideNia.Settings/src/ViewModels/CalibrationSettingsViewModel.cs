/*
 * Loads the global calibration defaults through the mediator into editable properties when the
 * page is selected, and writes them back as one GlobalCalibrationSettingsDto when the selection
 * moves away. OnSelectedAsync fills the flat grid, detection and thickness properties, hands
 * scale-validation values to a child object and rebuilds the calibration-bar child.
 * OnSelectionChangingAsync reverses this: CreateCalibrationGridDto gathers the properties, each
 * child supplies its own DTO, and one SetGlobalCalibrationSettings command stores them. The two
 * methods are expected to run in pairs, since the child's activation state is switched on in the
 * first and off in the second.
 */
using Privenex.Application.Requests.Calibration.Dtos;
using Privenex.Application.Requests.Settings.Commands;
using Privenex.Application.Requests.Settings.Dtos;
using MideNia.Common.DataTypes;
using MideNia.Common.Resources;
using MediatR;
using PropertyChanged;
using System;
using System.Threading.Tasks;

namespace MideNia.Settings.ViewModels
{
    [AddINotifyPropertyChangedInterface]
    public class CalibrationSettingsViewModel : ISettingsViewModel
    {
        private readonly IMediator _mediator;

        public CalibrationSettingsViewModel(IMediator mediator)
        {
            _mediator = mediator;
            // The scale-validation child is created once, keeps the mediator, and is only
            // refreshed from DTOs afterwards.
            ScaleValidationDefaultSettings = new ScaleValidationDefaultSettings(mediator);
            // Placeholder built from an empty DTO so the property is set before the first
            // OnSelectedAsync, which replaces the whole instance with loaded values.
            CalibrationBarDetectionSettings = new CalibrationBarDetectionSettingsViewModel(new CalibrationBarDetectionSettingsDto());
        }

        public string Name => Strings.Calibration;
        
        /// <summary>
        /// Passed through unchanged as the grid's unit name in both directions.
        /// </summary>
        public string LengthUnit { get; set; }

        public bool IsGridFiducial { get; set; }

        public bool UseComplexDistortions { get; set; }

        public bool MirrorY { get; set; }

        public int RegularGridWidth { get; set; }

        public int RegularGridHeight { get; set; }

        public int FiducialGridWidth { get; set; }

        public int FiducialGridHeight { get; set; }

        public double UnitDistance { get; set; }

        public double MultiGridOriginsDistance { get; set; }

        public CalibrationGridBackgroundType BackgroundType { get; set; }

        public ImageDecimationType DecimationType { get; set; }

        public double MinCircleDiameterPercent { get; set; }

        public double MaxCircleDiameterPercent { get; set; }

        public double MaxUndistortionErrorPx { get; set; }

        public double GridThickness { get; set; }

        public double SpecimenThickness { get; set; }

        public ScaleValidationDefaultSettings ScaleValidationDefaultSettings { get; }
        /// <summary>
        /// Private setter because OnSelectedAsync swaps in a new instance on every load instead of
        /// updating the existing one.
        /// </summary>
        public CalibrationBarDetectionSettingsViewModel CalibrationBarDetectionSettings { get; private set; }

        public bool IsSupportedByLicense() => true;

        public async Task OnSelectedAsync()
        {
            GlobalCalibrationSettingsDto settings = await _mediator.Send(new Privenex.Application.Requests.Settings.Queries.GetGlobalCalibrationSettings());
            CalibrationSettingsDto calibrationSettings = settings.DefaultSettings;
            IsGridFiducial = calibrationSettings.GridInfo.IsGridFiducial;
            UseComplexDistortions = calibrationSettings.UseComplexDistortions;
            MirrorY = calibrationSettings.GridInfo.MirrorY;
            LengthUnit = calibrationSettings.GridInfo.UnitName;

            // The stored GridSize belongs to whichever grid kind is active, and the other kind
            // gets its default size. For example, with a fiducial grid and a stored 7x9 size, the
            // fiducial fields become 7 and 9 while the regular fields take DefaultRegularGridSize.
            if (IsGridFiducial)
            {
                SetFiducialGridSize(calibrationSettings.GridInfo.GridSize);
                SetRegularGridSize(calibrationSettings.GridInfo.DefaultRegularGridSize);
            }
            else
            {
                SetFiducialGridSize(calibrationSettings.GridInfo.DefaultFiducialGridSize);
                SetRegularGridSize(calibrationSettings.GridInfo.GridSize);
            }

            UnitDistance = calibrationSettings.GridInfo.UnitDistance;
            // CamerasDistance on the DTO is shown as MultiGridOriginsDistance, and
            // CreateCalibrationGridDto maps it back to the same constructor argument.
            MultiGridOriginsDistance = calibrationSettings.CamerasDistance;
            BackgroundType = calibrationSettings.GridInfo.LightBackground.ToGridBackgroundType();
            // The integer decimation factor is cast straight to the enum, and the save path casts
            // it back to int.
            DecimationType = (ImageDecimationType)calibrationSettings.GridInfo.ResolutionDecimationFactor;
            MinCircleDiameterPercent = calibrationSettings.GridInfo.CircleDiameterRangePercent.Start;
            MaxCircleDiameterPercent = calibrationSettings.GridInfo.CircleDiameterRangePercent.End;
            MaxUndistortionErrorPx = calibrationSettings.MaxUndistortionErrorPx;
            GridThickness = calibrationSettings.GridThickness;
            SpecimenThickness = calibrationSettings.SpecimenThickness;
            // Values must be copied into the child before OnActivateAsync runs, and IsActivated is
            // set only once activation has finished.
            ScaleValidationDefaultSettings.UpdateFromDto(settings.ScaleValidationDefaultSettings);
            await ScaleValidationDefaultSettings.OnActivateAsync();
            ScaleValidationDefaultSettings.IsActivated = true;
            CalibrationBarDetectionSettings = new CalibrationBarDetectionSettingsViewModel(settings.CalibrationBarDetectionSettings);
        }

        private void SetRegularGridSize(GalriNor.Types.Geometry.Size2I size)
        {
            RegularGridWidth = size.Width;
            RegularGridHeight = size.Height;
        }

        private void SetFiducialGridSize(GalriNor.Types.Geometry.Size2I size)
        {
            FiducialGridWidth = size.Width;
            FiducialGridHeight = size.Height;
        }

        /// <summary>
        /// Only the grid size that matches the current grid kind is saved. The other pair of width
        /// and height stays in memory for this session but is not written.
        /// </summary>
        private GalriNor.Types.Geometry.Size2I GetGridSize() => IsGridFiducial
            ? new GalriNor.Types.Geometry.Size2I(FiducialGridWidth, FiducialGridHeight)
            : new GalriNor.Types.Geometry.Size2I(RegularGridWidth, RegularGridHeight);

        /// <summary>
        /// Rebuilds the DTO from the current property values, so it reflects whatever the user has
        /// edited since OnSelectedAsync.
        /// </summary>
        private CalibrationSettingsDto CreateCalibrationGridDto()
        {
            CalibrationGridInfoDto gridInfo = new CalibrationGridInfoDto(
                IsGridFiducial,
                BackgroundType.IsLightBackground(),
                MirrorY,
                GetGridSize(),
                UnitDistance,
                LengthUnit)
            {
                ResolutionDecimationFactor = (int)DecimationType,
                CircleDiameterRangePercent = new GalriNor.Types.Geometry.Range2D(MinCircleDiameterPercent, MaxCircleDiameterPercent)
            };

            return new CalibrationSettingsDto(
                gridInfo,
                UseComplexDistortions,
                MultiGridOriginsDistance)
            {
                MaxUndistortionErrorPx = MaxUndistortionErrorPx,
                GridThickness = GridThickness,
                SpecimenThickness = SpecimenThickness
            };
        }

        public async Task OnSelectionChangingAsync()
        {
            CalibrationSettingsDto calibrationSettings = CreateCalibrationGridDto();
            ScaleValidationDefaultSettingsDto scaleValidationSettings = ScaleValidationDefaultSettings.GetDto();
            CalibrationBarDetectionSettingsDto calibrationBarSettings = CalibrationBarDetectionSettings.GetDto();
            GlobalCalibrationSettingsDto globalSettings = new GlobalCalibrationSettingsDto(
                calibrationSettings,
                scaleValidationSettings,
                calibrationBarSettings);
            // Settings are stored first. Only afterwards is the scale-validation child marked
            // inactive and then deactivated, the reverse of the order used on selection.
            await _mediator.Send(new SetGlobalCalibrationSettings(globalSettings));
            ScaleValidationDefaultSettings.IsActivated = false;
            await ScaleValidationDefaultSettings.OnDeactivateAsync();
        }
    }
}
