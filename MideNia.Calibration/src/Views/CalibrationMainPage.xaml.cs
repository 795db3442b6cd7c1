/*
 * Sets up the main calibration page by making the injected view model its data context and copying
 * watermark and corner-logo settings from the injected brand into four dependency properties that
 * the page's markup can bind to. The two brand booleans are mapped to WPF alignment and stretch
 * values, while the two image sources are copied as given.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using Privenex.Branding;
using MideNia.Calibration.ViewModels;

namespace MideNia.Calibration.Views
{
    /// <summary>
    /// Interaction logic for CalibrationMainPage.xaml
    /// </summary>
    public partial class CalibrationMainPage
    {
        public CalibrationMainPage(ICalibrationMainPageVm viewModel, IBrand brand)
        {
            InitializeComponent();
            DataContext = viewModel;
            // A true WatermarkAlignmentRightNotLeft gives AlignmentX.Right and false gives
            // AlignmentX.Left; the property is assigned in both cases.
            WatermarkImageAlignmentX = brand.WatermarkAlignmentRightNotLeft ? AlignmentX.Right : AlignmentX.Left;
            // True maps to Stretch.Uniform, which scales the image to fit and keeps its aspect
            // ratio; false maps to Stretch.None, which shows it at natural size.
            WatermarkImageStretch = brand.WatermarkStretchUniformNotNone ? Stretch.Uniform : Stretch.None;
            WatermarkImageSource = brand.WatermarkImageSource;
            CornerLogoImageSource = brand.CornerLogoImageSource;
        }

        public AlignmentX WatermarkImageAlignmentX
        {
            get { return (AlignmentX)GetValue(WatermarkImageAlignmentXProperty); }
            set { SetValue(WatermarkImageAlignmentXProperty, value); }
        }

        /// <summary>
        /// The default is AlignmentX.Right, but it holds only until the constructor assigns the
        /// brand's choice.
        /// </summary>
        public static readonly DependencyProperty WatermarkImageAlignmentXProperty = DependencyProperty.Register(nameof(WatermarkImageAlignmentX), typeof(AlignmentX), typeof(CalibrationMainPage), new PropertyMetadata(AlignmentX.Right));

        public Stretch WatermarkImageStretch
        {
            get { return (Stretch)GetValue(WatermarkImageStretchProperty); }
            set { SetValue(WatermarkImageStretchProperty, value); }
        }

        /// <summary>
        /// Registered with Stretch.Uniform as its default, which the constructor then overwrites.
        /// </summary>
        public static readonly DependencyProperty WatermarkImageStretchProperty = DependencyProperty.Register(nameof(WatermarkImageStretch), typeof(Stretch), typeof(CalibrationMainPage), new PropertyMetadata(Stretch.Uniform));

        public ImageSource WatermarkImageSource
        {
            get { return (ImageSource)GetValue(WatermarkImageSourceProperty); }
            set { SetValue(WatermarkImageSourceProperty, value); }
        }

        /// <summary>
        /// The metadata gives no default, so the value is null until the constructor copies the
        /// brand's watermark image.
        /// </summary>
        public static readonly DependencyProperty WatermarkImageSourceProperty = DependencyProperty.Register(nameof(WatermarkImageSource), typeof(ImageSource), typeof(CalibrationMainPage), new PropertyMetadata());

        public ImageSource CornerLogoImageSource
        {
            get { return (ImageSource)GetValue(CornerLogoImageSourceProperty); }
            set { SetValue(CornerLogoImageSourceProperty, value); }
        }

        public static readonly DependencyProperty CornerLogoImageSourceProperty = DependencyProperty.Register(nameof(CornerLogoImageSource), typeof(ImageSource), typeof(CalibrationMainPage), new PropertyMetadata());
    }
}
