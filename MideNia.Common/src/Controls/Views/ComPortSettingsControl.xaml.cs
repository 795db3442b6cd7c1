/*
 * Code-behind for a WPF user control; it only loads the content defined in its XAML.
 */
using System.Windows.Controls;

namespace MideNia.Common.Controls.Views
{
    public partial class ComPortSettingsControl : UserControl
    {
        public ComPortSettingsControl()
        {
            InitializeComponent();
        }
    }
}
