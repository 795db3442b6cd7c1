/*
 * Code-behind that only loads the XAML for the additional camera options selector control.
 */
using System.Windows.Controls;

namespace MideNia.Common.Options
{
    /// <summary>
    /// Interaction logic for AdditionalCameraOptionsSelector.xaml
    /// </summary>
    public partial class AdditionalCameraOptionsSelector : UserControl
    {
        public AdditionalCameraOptionsSelector()
        {
            InitializeComponent();
        }
    }
}
