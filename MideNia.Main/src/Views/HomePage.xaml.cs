/*
 * Home page control that takes its data context from the home view model and copies the brand's
 * watermark placement, stretch, image and corner logo into dependency properties for the XAML to
 * bind. Each value is set once, in the constructor. The registered defaults of Right alignment and
 * Uniform stretch hold only until then.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using Privenex.Branding;
using MideNia.Main.ViewModels;

namespace MideNia.Main.Views
{
    /// <summary>
    /// Interaction logic for HomePage.xaml
    /// </summary>
    public partial class HomePage : UserControl
    {
        /// <summary>
        /// The brand must not be null: the first property read from it would throw.
        /// </summary>
        public HomePage(IHomeViewModel homeViewModel, IBrand brand)
        {
            InitializeComponent();
            DataContext = homeViewModel;

            // True brand flags give Right and Uniform, false ones give Left and None.
            WatermarkImageAlignmentX = brand.WatermarkAlignmentRightNotLeft ? AlignmentX.Right : AlignmentX.Left;
            WatermarkImageStretch = brand.WatermarkStretchUniformNotNone ? Stretch.Uniform : Stretch.None;
            // Either image source stays null if the brand returns null, matching the registered
            // default.
            WatermarkImageSource = brand.WatermarkImageSource;
            CornerLogoImageSource = brand.CornerLogoImageSource;
        }

        public static readonly DependencyProperty WatermarkImageAlignmentXProperty = DependencyProperty.Register(
           "WatermarkImageAlignmentX", typeof(AlignmentX), typeof(HomePage),
           new PropertyMetadata(AlignmentX.Right));

        public AlignmentX WatermarkImageAlignmentX
        {
            get => (AlignmentX)GetValue(WatermarkImageAlignmentXProperty);
            set => SetValue(WatermarkImageAlignmentXProperty, value);
        }

        public static readonly DependencyProperty WatermarkImageStretchProperty = DependencyProperty.Register(
           "WatermarkImageStretch", typeof(Stretch), typeof(HomePage),
            new PropertyMetadata(Stretch.Uniform));

        public Stretch WatermarkImageStretch
        {
            get => (Stretch)GetValue(WatermarkImageStretchProperty);
            set => SetValue(WatermarkImageStretchProperty, value);
        }

        public static readonly DependencyProperty WatermarkImageSourceProperty = DependencyProperty.Register(
           "WatermarkImageSource", typeof(ImageSource), typeof(HomePage), new PropertyMetadata(default(ImageSource)));

        public ImageSource WatermarkImageSource
        {
            get => (ImageSource)GetValue(WatermarkImageSourceProperty);
            set => SetValue(WatermarkImageSourceProperty, value);
        }

        /// <summary>
        /// Holds the brand's corner logo and, like the watermark source, defaults to null.
        /// </summary>
        public static readonly DependencyProperty CornerLogoImageSourceProperty = DependencyProperty.Register(
           "CornerLogoImageSource", typeof(ImageSource), typeof(HomePage), new PropertyMetadata(default(ImageSource)));
        public ImageSource CornerLogoImageSource
        {
            get => (ImageSource)GetValue(CornerLogoImageSourceProperty);
            set => SetValue(CornerLogoImageSourceProperty, value);
        }
    }
}
