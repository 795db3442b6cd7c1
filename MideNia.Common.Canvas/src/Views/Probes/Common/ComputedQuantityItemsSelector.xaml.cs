/*
 * Code-behind whose constructor only loads the control's markup; it adds no logic.
 */
using System.Windows;
using System.Windows.Controls;

namespace MideNia.Common.Canvas.Views.Probes.Common
{
    public partial class ComputedQuantityItemsSelector : UserControl
    {
        public ComputedQuantityItemsSelector()
        {
            InitializeComponent();
        }
    }
}
