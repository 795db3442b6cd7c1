using System.Windows.Controls;

namespace MideNia.Settings.Views
{
    /// <summary>
    /// Lógica de interacción para SelectMasterCameraDialog.xaml
    /// </summary>
    public partial class SelectMasterCameraDialog : UserControl
    {
        public SelectMasterCameraDialog()
        {
            InitializeComponent();
        }
    }
}
