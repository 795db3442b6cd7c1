/*
 * Code-behind for the distance dialog. Clicking the flat or round image checks the matching radio
 * button, so each image selects its specimen type.
 */
using System.Windows.Controls;
using System.Windows.Input;

namespace MideNia.Common.Measurement.Views
{
    public partial class ChangeDistanceDialog : UserControl
    {
        public ChangeDistanceDialog()
        {
            this.InitializeComponent();
        }

        private void FlatImage_OnMouseDown(object sender, MouseButtonEventArgs e)
        {
            FlatRadioButton.IsChecked = true;
        }

        private void RoundImage_OnMouseDown(object sender, MouseButtonEventArgs e)
        {
            RoundRadioButton.IsChecked = true;
        }
    }
}
