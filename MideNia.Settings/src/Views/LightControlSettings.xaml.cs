/*
 * Code-behind that builds this user control from its XAML and nothing more.
 */
using System.Windows.Controls;

namespace MideNia.Settings.Views
{
    public partial class LightControlSettings : UserControl
    {
        public LightControlSettings()
        {
            InitializeComponent();
        }
    }
}
