/*
 * Shows a splash window whose image comes from the brand passed to the constructor. The image sits
 * in a dependency property so the window's XAML can bind to it. The constructor loads the markup
 * first and then copies the brand's image in.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Media.Animation;
using Privenex.Branding;

namespace Privenex
{
    /// <summary>
    /// Interaction logic for AnimatedSplashScreen.xaml
    /// </summary>
    public partial class AnimatedSplashScreen : Window
    {
        public static readonly DependencyProperty SplashScreenImageSourceProperty =
            DependencyProperty.Register("SplashScreenImageSource", typeof(ImageSource), typeof(AnimatedSplashScreen), new PropertyMetadata(default(ImageSource)));

        public AnimatedSplashScreen(IBrand brand)
        {
            // A null brand is rejected before any markup is loaded.
            if (brand == null)
                throw new ArgumentNullException(nameof(brand));

            InitializeComponent();

            SplashScreenImageSource = brand.SplashScreenImageSource;
        }

        public ImageSource SplashScreenImageSource
        {
            get { return (ImageSource)GetValue(SplashScreenImageSourceProperty); }
            set { SetValue(SplashScreenImageSourceProperty, value); }
        }
    }
}
