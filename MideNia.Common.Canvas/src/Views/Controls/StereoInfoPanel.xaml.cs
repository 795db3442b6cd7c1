using System.Windows.Controls;

namespace MideNia.Common.Canvas.Views.Controls {
    /// <summary>
    /// Interaction logic for StereoInfoPanel.xaml
    /// </summary>
    public partial class StereoInfoPanel : UserControl {
        /// <summary>
        /// This panel has no content or logic of its own.
        /// </summary>
        public StereoInfoPanel() {
            InitializeComponent();
        }
    }
}
