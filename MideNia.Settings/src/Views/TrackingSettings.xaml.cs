using System.Windows.Controls;

namespace MideNia.Settings.Views
{
    /// <summary>
    /// Interaction logic for TrackingSettings.xaml
    /// </summary>
    public partial class TrackingSettings : UserControl
    {
        public TrackingSettings()
        {
            InitializeComponent();
        }
    }
}
