using System.Windows.Controls;

namespace MideNia.Common.Canvas.Views.Controls {
    /// <summary>
    /// Interaction logic for DeformedInfoPanel.xaml
    /// </summary>
    public partial class DeformedInfoPanel : UserControl {
        /// <summary>
        /// This panel has no content or logic of its own.
        /// </summary>
        public DeformedInfoPanel() {
            InitializeComponent();
        }
    }
}
