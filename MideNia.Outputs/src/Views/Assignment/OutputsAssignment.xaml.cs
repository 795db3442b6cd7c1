/*
 * Code-behind for a WPF user control whose constructor only loads its XAML.
 */
using System.Windows.Controls;

namespace MideNia.Outputs.Views.Assignment;

public partial class OutputsAssignment : UserControl
{
    public OutputsAssignment()
    {
        InitializeComponent();
    }
}
