/*
 * Exposes four bindable dependency properties for a pulse progress display. Their defaults of 0,
 * true, 0 and 0 match what ResetPulseGenerationProgress sets in the wireless view model. Each CLR
 * property only forwards to GetValue or SetValue.
 */
using System.Windows;
using System.Windows.Controls;

namespace SyncApp.Views.WirelessSync;

public partial class WirelessSyncPulseGenerationProgressView : UserControl
{
    /// <summary>
    /// The registered name comes from nameof, so it always matches the CLR wrapper that XAML
    /// bindings refer to.
    /// </summary>
    public static readonly DependencyProperty GeneratedPulseCountProperty =
	    DependencyProperty.Register(nameof(GeneratedPulseCount), typeof(int), typeof(WirelessSyncPulseGenerationProgressView), new PropertyMetadata(0));

    /// <summary>
    /// Defaults to true, so before any value is bound the control reads as infinite, as after a
    /// reset.
    /// </summary>
    public static readonly DependencyProperty IsPulseGenerationInfiniteProperty =
        DependencyProperty.Register(nameof(IsPulseGenerationInfinite), typeof(bool), typeof(WirelessSyncPulseGenerationProgressView), new PropertyMetadata(true));

    public static readonly DependencyProperty PulseGenerationProgressPercentProperty =
        DependencyProperty.Register(nameof(PulseGenerationProgressPercent), typeof(int), typeof(WirelessSyncPulseGenerationProgressView), new PropertyMetadata(0));

    public static readonly DependencyProperty SignalStrengthProperty =
        DependencyProperty.Register(nameof(SignalStrength), typeof(int), typeof(WirelessSyncPulseGenerationProgressView), new PropertyMetadata(0));

    /// <summary>
    /// WPF bindings set the dependency property directly and bypass this wrapper, so any logic
    /// added here would not run for bound values.
    /// </summary>
    public int GeneratedPulseCount
    {
        get => (int)GetValue(GeneratedPulseCountProperty);
        set => SetValue(GeneratedPulseCountProperty, value);
    }

    public bool IsPulseGenerationInfinite
    {
        get => (bool)GetValue(IsPulseGenerationInfiniteProperty);
        set => SetValue(IsPulseGenerationInfiniteProperty, value);
    }

    public int PulseGenerationProgressPercent
    {
        get => (int)GetValue(PulseGenerationProgressPercentProperty);
        set => SetValue(PulseGenerationProgressPercentProperty, value);
    }

    public int SignalStrength
    {
        get => (int)GetValue(SignalStrengthProperty);
        set => SetValue(SignalStrengthProperty, value);
    }

    public WirelessSyncPulseGenerationProgressView()
    {
	    InitializeComponent();
    }
}
