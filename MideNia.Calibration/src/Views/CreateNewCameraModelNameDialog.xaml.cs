using System.Windows.Controls;

namespace MideNia.Calibration.Views;

/// <summary>
/// The view of the name dialog; its data template pairs it with the view model.
/// </summary>
public partial class CreateNewCameraModelNameDialog : UserControl
{
    public CreateNewCameraModelNameDialog()
    {
        InitializeComponent();
    }
}
