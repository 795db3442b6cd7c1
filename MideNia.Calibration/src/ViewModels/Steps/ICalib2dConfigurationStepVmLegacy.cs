using Privenex.Application.Requests.Calibration.Dtos;
using MideNia.Common.Wizard;
using System.Collections.Generic;

namespace MideNia.Calibration.ViewModels.Steps
{
    /// <summary>
    /// Legacy 2D configuration step. Its results feed ICalibDefinitionVmLegacy.InitializeAsync.
    /// </summary>
    public interface ICalib2dConfigurationStepVmLegacy : IWizardStepVm
    {
        bool IsModificationOfExisting { get; }

        string CalibrationName { get; }

        CalibrationTypeLegacy SelectedCalibrationType { get; }

        string LengthUnit { get; }

        /// <summary>
        /// Settings are produced on demand through a method call, not held as a property.
        /// </summary>
        CalibrationSettingsDto GetCalibrationSettings();

        /// <summary>
        /// Plain double with no range enforced by this contract.
        /// </summary>
        double OriginsDistance { get; }

        /// <summary>
        /// Відмітка, чи вибрано опцію калібрування камери.
        /// </summary>
        bool CalibrateCameraModel { get; }

        /// <summary>
        /// Отримання інформацій про камери обраних камер, якщо опція калібрування камер обрана.
        /// </summary>
        IReadOnlyList<CameraInfoDto> SelectedCameraInfo { get; }

        /// <summary>
        /// Отримання відмітки, чи є хоча б одна камера, яка створена за допомогою давнього алгоритму,
        /// який використовувала Privenex ранніх версій, та для якої необхідно виконати калібрування камер.
        /// </summary>
        bool AnyCameraNeedsModelCalibration { get; }

        /// <summary>
        /// Отримання інформацій про камери, для яких виконана старою версією Privenex, яка використовувала давній алгоритм reproject,
        /// та для яких потрібно зробити перекалібрування.
        /// </summary>
        /// <returns>Перелік камер, для яких потрібно зробити перекалібрування.</returns>
        IReadOnlyList<CameraInfoDto> GetCamerasRequiringCameraModelCalibration();
    }
}
