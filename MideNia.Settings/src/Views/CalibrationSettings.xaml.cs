/*
 * WPF user control whose constructor only loads its XAML content.
 */
using System.Windows.Controls;

namespace MideNia.Settings.Views
{
    public partial class CalibrationSettings : UserControl
    {
        public CalibrationSettings()
        {
            InitializeComponent();
        }
    }
}
