/*
 * Supplies branding values for one licensed company. It has a company-specific about title and a
 * non-null support address. It has no window icon or corner logo and registers no theme
 * dictionaries.
 */
using System;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using Utils.Wpf.Common.Generic;

namespace Privenex.Branding.Brands
{
    /// <summary>
    /// Shares the about title and support mail with PelvoZoBrand and differs only in its images.
    /// </summary>
    internal class ValsabexBrand : IBrand
    {
        public string AppName => "Privenex";
        public string AboutPageTitle => "Privenex by DorriRo s.r.o.";
        public string SupportMail => "support@vendor.example";
        public bool WatermarkAlignmentRightNotLeft => true;
        public bool WatermarkStretchUniformNotNone => true;

        public ImageSource WindowIcon => null;

        /// <summary>
        /// Splash and watermark both point at one file in the brand's own folder; each read still
        /// decodes it into a new BitmapImage.
        /// </summary>
        public ImageSource SplashScreenImageSource => new BitmapImage(new Uri("pack://application:,,,/Privenex.Branding;component/Resources/Valsabex/ValsabexSplashScreen.png", UriKind.RelativeOrAbsolute));

        public ImageSource WatermarkImageSource => new BitmapImage(new Uri("pack://application:,,,/Privenex.Branding;component/Resources/Valsabex/ValsabexSplashScreen.png", UriKind.RelativeOrAbsolute));

        public ImageSource CornerLogoImageSource => null;

        /// <summary>
        /// Adds nothing to the register, so the images are this brand's only visual customisation.
        /// </summary>
        public void OverrideDefaultDesignTheme(IResourceDictionaryRegister resourceDictionaryRegister)
        {
            // No theme override for now.
        }
    }
}
