/*
 * Constructor only calls InitializeComponent to load this user control's XAML.
 */
using System.Windows.Controls;

namespace MideNia.Settings.Views
{
    public partial class ScriptingSettings : UserControl
    {
        public ScriptingSettings()
        {
            InitializeComponent();
        }
    }
}
