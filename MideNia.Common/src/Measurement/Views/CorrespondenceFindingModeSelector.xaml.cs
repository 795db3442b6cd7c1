/*
 * Code-behind that only loads the correspondence finding mode selector's XAML layout.
 */
using System.Windows.Controls;

namespace MideNia.Common.Measurement.Views
{
    /// <summary>
    /// Interaction logic for CorrespondenceFindingModeSelector.xaml
    /// </summary>
    public partial class CorrespondenceFindingModeSelector : UserControl
    {
        public CorrespondenceFindingModeSelector()
        {
            this.InitializeComponent();
        }
    }
}
