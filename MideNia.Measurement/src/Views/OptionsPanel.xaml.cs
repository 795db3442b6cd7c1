using System.Windows.Controls;


namespace MideNia.Measurement.Views {
    /// <summary>
    /// Interaction logic for OptionsPanel.xaml
    /// </summary>
    public sealed partial class OptionsPanel : UserControl {
        /// <summary>
        /// Sealed and without logic; the page reads its layout size to limit the splitter.
        /// </summary>
        public OptionsPanel() {
            InitializeComponent();
        }
    }
}
