/*
 * Keeps the SelectedMode dependency property and three toggle buttons in step in both directions.
 * When the property changes, from code or from a binding, OnSelectedModeChanged sets IsChecked on
 * the matching button. When the user checks a button, its Checked handler writes the matching mode
 * back to the property.
 */
using System;
using Privenex.Application.Requests.Methods.Dtos;
using System.Windows;
using System.Windows.Controls;

namespace MideNia.Common.Controls.Views;

/// <summary>
///     ImportProbesModeControl.xaml
/// </summary>
public partial class ImportProbesModeControl
{
    /// <summary>
    ///     Конструктор
    /// </summary>
    public ImportProbesModeControl()
    {
        InitializeComponent();
    }

    /// <summary>
    ///     Текущий выбор.
    /// </summary>
    public ImportProbesModeDto SelectedMode
    {
        get => (ImportProbesModeDto)GetValue(SelectedModeProperty);
        set => SetValue(SelectedModeProperty, value);
    }

    /// <summary>
    /// Registered as two-way by default, so a binding to SelectedMode pushes button choices back to
    /// its source without Mode=TwoWay. The default value is None.
    /// </summary>
    public static readonly DependencyProperty SelectedModeProperty =
        DependencyProperty.Register(nameof(SelectedMode), typeof(ImportProbesModeDto), typeof(ImportProbesModeControl),
            new FrameworkPropertyMetadata(ImportProbesModeDto.None,
                FrameworkPropertyMetadataOptions.BindsTwoWayByDefault, OnSelectedModeChanged));

    private static void OnSelectedModeChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
    {
        var control = (ImportProbesModeControl)d;
        // Only the button for the new value is set here, and the other buttons are left as they
        // are. Checking that button raises its Checked handler, which writes the same value back.
        // Because the value has not changed, this callback is not called again, so the round trip
        // stops there.
        switch (e.NewValue)
        {
            // None has no button of its own and is shown by unchecking all three.
            case ImportProbesModeDto.None:
                control.ProbeBtn.IsChecked = false;
                control.OptionsBtn.IsChecked = false;
                control.BothBtn.IsChecked = false;
                break;
            case ImportProbesModeDto.Probes:
                control.ProbeBtn.IsChecked = true;
                break;
            case ImportProbesModeDto.TrackingOptions:
                control.OptionsBtn.IsChecked = true;
                break;
            case ImportProbesModeDto.Both:
                control.BothBtn.IsChecked = true;
                break;
            // Any value outside the four named members, such as an integer cast to the enum, is
            // rejected.
            default: throw new ArgumentOutOfRangeException(nameof(e.NewValue));
        }
    }

    private void ProbeBtnOnChecked(object sender, RoutedEventArgs e)
    {
        // SetCurrentValue changes the value but keeps any binding on the property. SetValue here
        // would replace that binding with a local value and cut the link to the bound source.
        SetCurrentValue(SelectedModeProperty, ImportProbesModeDto.Probes);
    }

    private void OptionsBtnOnChecked(object sender, RoutedEventArgs e)
    {
        SetCurrentValue(SelectedModeProperty, ImportProbesModeDto.TrackingOptions);
    }

    private void BothBtnOnChecked(object sender, RoutedEventArgs e)
    {
        SetCurrentValue(SelectedModeProperty, ImportProbesModeDto.Both);
    }
}
