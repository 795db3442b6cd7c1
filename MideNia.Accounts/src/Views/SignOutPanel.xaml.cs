/*
 * Code-behind for the sign-out panel. It sets the view model as DataContext and copies the brand's
 * watermark alignment, stretch, image and corner logo into dependency properties for the XAML. It
 * has no password box, so unlike the other panels it registers no Loaded handler, and sign-out
 * runs entirely through the view model's command.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using Privenex.Branding;
using MideNia.Accounts.ViewModels;

namespace MideNia.Accounts.Views
{
    /// <summary>
    /// Interaction logic for SignOutPanel.xaml
    /// </summary>
    public partial class SignOutPanel
    {
        public SignOutPanel(ISignOutPanelViewModel viewModel, IBrand brand)
        {
            InitializeComponent();
            // A null view model throws ArgumentNullException after InitializeComponent has run.
            DataContext = viewModel ?? throw new ArgumentNullException(nameof(viewModel));
            // A true flag gives Right, false gives Left, replacing the registered default.
            WatermarkImageAlignmentX = brand.WatermarkAlignmentRightNotLeft ? AlignmentX.Right : AlignmentX.Left;
            // A true flag gives Uniform, false gives None.
            WatermarkImageStretch = brand.WatermarkStretchUniformNotNone ? Stretch.Uniform : Stretch.None;
            WatermarkImageSource = brand.WatermarkImageSource;
            CornerLogoImageSource = brand.CornerLogoImageSource;
        }

        public static readonly DependencyProperty WatermarkImageAlignmentXProperty = DependencyProperty.Register(nameof(WatermarkImageAlignmentX), typeof(AlignmentX), typeof(SignOutPanel), new PropertyMetadata(AlignmentX.Right));

        public AlignmentX WatermarkImageAlignmentX
        {
            get => (AlignmentX)GetValue(WatermarkImageAlignmentXProperty);
            set => SetValue(WatermarkImageAlignmentXProperty, value);
        }

        public static readonly DependencyProperty WatermarkImageStretchProperty = DependencyProperty.Register(nameof(WatermarkImageStretch), typeof(Stretch), typeof(SignOutPanel), new PropertyMetadata(Stretch.Uniform));

        public Stretch WatermarkImageStretch
        {
            get => (Stretch)GetValue(WatermarkImageStretchProperty);
            set => SetValue(WatermarkImageStretchProperty, value);
        }

        /// <summary>
        /// No default is registered, so the value is null unless the brand supplies an image.
        /// </summary>
        public static readonly DependencyProperty WatermarkImageSourceProperty = DependencyProperty.Register(nameof(WatermarkImageSource), typeof(ImageSource), typeof(SignOutPanel));

        public ImageSource WatermarkImageSource
        {
            get => (ImageSource)GetValue(WatermarkImageSourceProperty);
            set => SetValue(WatermarkImageSourceProperty, value);
        }

        public static readonly DependencyProperty CornerLogoImageSourceProperty = DependencyProperty.Register(nameof(CornerLogoImageSource), typeof(ImageSource), typeof(SignOutPanel));

        public ImageSource CornerLogoImageSource
        {
            get => (ImageSource)GetValue(CornerLogoImageSourceProperty);
            set => SetValue(CornerLogoImageSourceProperty, value);
        }
    }
}
