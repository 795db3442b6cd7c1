/*
 * Code-behind for a user control that has no properties or logic of its own; its constructor only
 * loads the XAML content.
 */
using System.Windows;
using System.Windows.Controls;

namespace MideNia.Common.Canvas.Views.Controls
{
    /// <summary>
    /// Logique d'interaction pour ProbeInfoPanel.xaml
    /// </summary>
    public partial class ProbeInfoPanel : UserControl
    {
        public ProbeInfoPanel()
        {
            InitializeComponent();
        }
    }
}
