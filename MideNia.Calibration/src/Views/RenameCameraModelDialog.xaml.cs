/*
 * Dialog content that selects all text in its text box on load, so typing replaces the current
 * name.
 */
using System.Windows;
using System.Windows.Controls;


namespace MideNia.Calibration.Views;

public partial class RenameCameraModelDialog : UserControl {

    public RenameCameraModelDialog() {
        InitializeComponent();
        Loaded += (s, e) => {
            this.TextBox.SelectAll();
        };
    }

}
