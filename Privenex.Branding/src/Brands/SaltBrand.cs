/*
 * Supplies branding values for one licensed company. Its about title names the vendor, and it has
 * no support mail, window icon or corner logo. It uses a colour logo for the splash and a
 * grayscale one for the watermark. Its theme is only its own colour dictionary, without the shared
 * light theme.
 */
using System;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using Utils.Wpf.Common.Generic;

namespace Privenex.Branding.Brands
{
    public class SaltBrand : IBrand
    {
        public string AppName => "Privenex";
        public string AboutPageTitle => "Privenex by DorriRo s.r.o.";
        public string SupportMail => null;
        public bool WatermarkAlignmentRightNotLeft => true;
        public bool WatermarkStretchUniformNotNone => true;

        public ImageSource WindowIcon => null;

        /// <summary>
        /// Splash and watermark use different files; each getter builds a new BitmapImage per read.
        /// </summary>
        public ImageSource SplashScreenImageSource => new BitmapImage(new Uri("pack://application:,,,/Privenex.Branding;component/Resources/Salt/SALT-LOGO-BARVA.png", UriKind.RelativeOrAbsolute));

        public ImageSource WatermarkImageSource => new BitmapImage(new Uri("pack://application:,,,/Privenex.Branding;component/Resources/Salt/SALT-LOGO-grayscale.png", UriKind.RelativeOrAbsolute));

        public ImageSource CornerLogoImageSource => null;

        public void OverrideDefaultDesignTheme(IResourceDictionaryRegister resourceDictionaryRegister)
        {
            // Just the brand colour file is registered; unlike brands that add LightTheme.xaml
            // first, no shared theme dictionary precedes it.
            resourceDictionaryRegister.AddResourceDictionary(new Uri("pack://application:,,,/Privenex.Branding;component/Resources/Salt/Colors.xaml", UriKind.RelativeOrAbsolute));
        }
    }
}
