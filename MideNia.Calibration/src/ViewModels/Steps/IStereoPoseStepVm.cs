using System.Collections.Generic;
using Privenex.Application.Requests.Calibration.Services;
using Privenex.Application.Requests.Methods.Dtos;
using MideNia.Common.Options;
using MideNia.Common.Wizard;

namespace MideNia.Calibration.ViewModels.Steps
{
  /// <summary>
  /// Outputs of the stereo pose step that are consumed by later steps.
  /// </summary>
  public interface IStereoPoseStepVm : IWizardStepVm
  {
    /// <summary>
    /// Отримання результатів стереокалібрування (для кожної з камер) після успішного завершення калібрування.
    /// </summary>
    IReadOnlyList<IComputedCalibration3D> ComputedStereoPoses { get; }

    /// <summary>
    /// Отримання обраного повороту зображень.
    /// </summary>
    ImageCanvasRotationDto CanvasRotation { get; }

    /// <summary>
    /// Отримання кроку сітки калібрування, якщо він вже завчасно намальований або визначений методом.
    /// </summary>
    double? GridUnitDistance { get; }

    /// <summary>
    /// Отримання опцій множини кореляційних точок, які визначені на попередньому кроці.
    /// </summary>
    CorrespondenceFinderOptions CorrespondenceFinderOptions { get; }

    /// <summary>
    /// Отримання інформації про характеристики стереопарів для кожного обраного стереозображення.
    /// </summary>
    /// <returns>Інформація про стереопари.</returns>
    IReadOnlyList<IStereoEstimates>? GetStereoEstimates();
  }
}
