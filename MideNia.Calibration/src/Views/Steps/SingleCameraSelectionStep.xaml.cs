using MideNia.Calibration.ViewModels.Steps;

namespace MideNia.Calibration.Views.Steps;

/// <summary>
/// Provides an UI for selecting the camera for calibration of single camera.
/// </summary>
public partial class SingleCameraSelectionStep
{
    /// <summary>
    /// Creates an instance of the <see cref="SingleCameraSelectionStep"/> class.
    /// </summary>
    /// <param name="viewModel">The view model of the view.</param>
    public SingleCameraSelectionStep(ISingleCameraSelectionStepVm viewModel)
    {
        InitializeComponent();
        // The injected view model becomes the data context, so the XAML bindings resolve against
        // it.
        DataContext = viewModel;
    }
}
