/*
 * Output settings control whose query-ranges click handler walks the whole visual tree beneath it
 * and flashes every ComboBox named AnalogRangeComboBox.
 */
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using Privenex.WpfUtils;

namespace MideNia.Outputs.Views;

public partial class MccOutputConfiguration : UserControl
{
    public MccOutputConfiguration()
    {
        InitializeComponent();
    }
    
    private void OnClickQuerySupportedRanges(object sender, RoutedEventArgs e)
    {
        // The depth-first search is lazy and is not stopped early, so every matching combo box is
        // flashed, not just the first.
        foreach (ComboBox cb in FindChildren<ComboBox>(this))
        {
            if (cb.Name == "AnalogRangeComboBox")
            {
                VisualFeedbackHelper.Flash(cb, 0.75);   
            }
        }
    }

    private static IEnumerable<T> FindChildren<T>(DependencyObject parent) where T : DependencyObject
    {
        // A null parent yields an empty sequence.
        if (parent == null) yield break;

        // Each child is yielded before its own descendants, so matches come out in pre-order.
        int count = VisualTreeHelper.GetChildrenCount(parent);
        for (int i = 0; i < count; i++)
        {
            var child = VisualTreeHelper.GetChild(parent, i);

            if (child is T match)            // 1 – nested element
                yield return match;

            foreach (T d in FindChildren<T>(child))          // 2 – nested element’s children
                yield return d;
        }
    }
}
