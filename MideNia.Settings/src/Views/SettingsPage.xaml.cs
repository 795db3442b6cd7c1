/*
 * Code-behind for a WPF page that uses the given settings view model as its DataContext and
 * exposes three dependency properties describing a watermark image. The constructor reads the
 * brand once. Its two boolean flags pick the horizontal alignment and the stretch mode, and its
 * image source is assigned as given. Because these are dependency properties, the page's XAML can
 * bind to them and pick up the branded values.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using Privenex.Branding;
using MideNia.Settings.ViewModels;

namespace MideNia.Settings.Views;

/// <summary>
/// Interaction logic for SettingsPage.xaml
/// </summary>
public partial class SettingsPage {
    /// <summary>
    /// Defaults to right alignment until the constructor applies the brand's choice.
    /// </summary>
    public static readonly DependencyProperty WatermarkImageAlignmentXProperty = DependencyProperty.Register(
        "WatermarkImageAlignmentX",
        typeof (AlignmentX),
        typeof (SettingsPage),
        new PropertyMetadata(AlignmentX.Right)
    );

    public static readonly DependencyProperty WatermarkImageStretchProperty = DependencyProperty.Register(
        "WatermarkImageStretch",
        typeof (Stretch),
        typeof (SettingsPage),
        new PropertyMetadata(Stretch.Uniform)
    );

    /// <summary>
    /// Registered with no default value, so the property reads null until the constructor assigns
    /// the brand's image.
    /// </summary>
    public static readonly DependencyProperty WatermarkImageSourceProperty = DependencyProperty.Register(
        "WatermarkImageSource",
        typeof (ImageSource),
        typeof (SettingsPage),
        new PropertyMetadata()
    );

    public SettingsPage(ISettingsPageViewModel viewModel, IBrand brand) {
        InitializeComponent();
        DataContext                = viewModel;
        WatermarkImageAlignmentX = brand.WatermarkAlignmentRightNotLeft ? AlignmentX.Right : AlignmentX.Left;
        WatermarkImageStretch    = brand.WatermarkStretchUniformNotNone ? Stretch.Uniform : Stretch.None;
        WatermarkImageSource     = brand.WatermarkImageSource;
    }

    public AlignmentX WatermarkImageAlignmentX {
        get => (AlignmentX)GetValue(WatermarkImageAlignmentXProperty);
        set => SetValue(WatermarkImageAlignmentXProperty, value);
    }

    public Stretch WatermarkImageStretch {
        get => (Stretch)GetValue(WatermarkImageStretchProperty);
        set => SetValue(WatermarkImageStretchProperty, value);
    }

    public ImageSource WatermarkImageSource {
        get => (ImageSource)GetValue(WatermarkImageSourceProperty);
        set => SetValue(WatermarkImageSourceProperty, value);
    }
}
