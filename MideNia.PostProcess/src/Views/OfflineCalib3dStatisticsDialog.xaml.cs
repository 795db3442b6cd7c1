/*
 * Gives a statistics dialog control only its XAML-built content; no code-behind logic or data
 * binding is set up here.
 */
using System.Windows.Controls;

namespace MideNia.PostProcess.Views
{
    /// <summary>
    /// Interaction logic for OfflineCalib3dStatisticsDialog.xaml
    /// </summary>
    public partial class OfflineCalib3dStatisticsDialog : UserControl
    {
        /// <summary>Constructor.</summary>
        public OfflineCalib3dStatisticsDialog()
        {
            InitializeComponent();
        }

    }
}
