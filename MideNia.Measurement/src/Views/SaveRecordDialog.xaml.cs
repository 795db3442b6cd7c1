/*
 * Code-behind for the save-record dialog that selects all text in its box on load, so typing
 * replaces it.
 */
using System.Windows;
using System.Windows.Controls;

namespace MideNia.Measurement.Views {
    /// <summary>
    /// Interaction logic for SaveRecordDialog.xaml
    /// </summary>
    public partial class SaveRecordDialog : UserControl {
        public SaveRecordDialog() {
            InitializeComponent();
            Loaded += (s, e) => TextBox.SelectAll();
        }
    }
}
