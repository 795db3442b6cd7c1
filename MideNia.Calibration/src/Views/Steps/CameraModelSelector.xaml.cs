/*
 * Code-behind for a user control that only loads its XAML layout.
 */
using System.Windows.Controls;

namespace MideNia.Calibration.Views.Steps
{
    public partial class CameraModelSelector : UserControl
    {
        public CameraModelSelector()
        {
            InitializeComponent();
        }
    }
}
