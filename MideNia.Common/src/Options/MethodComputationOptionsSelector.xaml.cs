/*
 * Code-behind for a WPF user control that only loads its XAML.
 */
using System.Windows.Controls;

namespace MideNia.Common.Options
{
    public partial class MethodComputationOptionsSelector : UserControl
    {
        public MethodComputationOptionsSelector() => InitializeComponent();
    }
}
