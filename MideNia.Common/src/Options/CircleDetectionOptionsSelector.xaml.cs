/*
 * Code-behind for a control that edits the CircleDetectionOptions in its DataContext, exposing a
 * bindable UnitSuffix and mirroring the multiplier field's keyboard focus into
 * IsSearchDistanceFocused.
 */
using System.Windows;

namespace MideNia.Common.Options;

public partial class CircleDetectionOptionsSelector
{
    public static readonly DependencyProperty UnitSuffixProperty = DependencyProperty.Register(
        nameof(UnitSuffix), typeof (string), typeof (CircleDetectionOptionsSelector), new PropertyMetadata());

    public CircleDetectionOptionsSelector()
    {
        InitializeComponent();
    }

    /// <summary>
    /// Throws if DataContext holds another type; a null DataContext makes the focus handlers fail.
    /// </summary>
    private CircleDetectionOptions ViewModel => (CircleDetectionOptions) DataContext;

    public string UnitSuffix { get => (string) GetValue(UnitSuffixProperty); set => SetValue(UnitSuffixProperty, value); }

    private void DistanceMultiplier_OnGotFocus(object sender, RoutedEventArgs e)
    {
        ViewModel.IsSearchDistanceFocused = true;
    }

    private void DistanceMultiplier_OnLostFocus(object sender, RoutedEventArgs e)
    {
        ViewModel.IsSearchDistanceFocused = false;
    }
}
