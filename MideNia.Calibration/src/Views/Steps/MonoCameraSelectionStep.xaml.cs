using MideNia.Calibration.ViewModels.Steps;

namespace MideNia.Calibration.Views.Steps;

/// <summary>
/// Provides an UI for selecting the camera for mono calibration.
/// </summary>
public partial class MonoCameraSelectionStep
{
    /// <summary>
    /// Creates an instance of the <see cref="MonoCameraSelectionStep"/> class.
    /// </summary>
    /// <param name="viewModel">The view model of the view.</param>
    public MonoCameraSelectionStep(IMonoCameraSelectionStepVm viewModel)
    {
        InitializeComponent();
        // The view model is injected and used as the data context for all bindings in this step.
        DataContext = viewModel;
    }
}
