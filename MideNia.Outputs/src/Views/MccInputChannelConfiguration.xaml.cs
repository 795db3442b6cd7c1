/*
 * Code-behind for an input channel settings control whose query-ranges click handler only flashes
 * the analog range combo box as visual feedback.
 */
using System.Windows;
using System.Windows.Controls;
using Privenex.WpfUtils;

namespace MideNia.Outputs.Views;

public partial class MccInputChannelConfiguration : UserControl
{
    public MccInputChannelConfiguration()
    {
        InitializeComponent();
    }

    private void OnClickQuerySupportedRanges(object sender, RoutedEventArgs e)
    {
        VisualFeedbackHelper.Flash(AnalogRangeComboBox, 0.75);
    }
}
