
namespace MideNia.Calibration.ViewModels;

/// <summary>
/// Marks the view of the only step of an offline camera-model wizard; the wizard names the step
/// after the view type.
/// </summary>
public interface ICameraModelOfflineStepView
{
}
