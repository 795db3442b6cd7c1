/*
 * Supplies branding values for one licensed company. It has a company-specific about title and a
 * non-null support address. It has no window icon or corner logo and adds no theme dictionaries.
 */
using System;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using Utils.Wpf.Common.Generic;

namespace Privenex.Branding.Brands
{
    /// <summary>
    /// Shares the about title and support mail with ValsabexBrand and reuses one image for splash
    /// and watermark.
    /// </summary>
    internal class PelvoZoBrand : IBrand
    {
        public string AppName => "Privenex";
        public string AboutPageTitle => "Privenex by DorriRo s.r.o.";
        /// <summary>
        /// Several other brands return null here, so any UI showing support mail has to handle both
        /// a real address and null.
        /// </summary>
        public string SupportMail => "support@vendor.example";
        public bool WatermarkAlignmentRightNotLeft => true;
        public bool WatermarkStretchUniformNotNone => true;

        public ImageSource WindowIcon => null;

        public ImageSource SplashScreenImageSource => new BitmapImage(new Uri("pack://application:,,,/Privenex.Branding;component/Resources/PelvoZo/PelvoZoSplashScreen.png", UriKind.RelativeOrAbsolute));

        /// <summary>
        /// The URI equals the splash one, yet a separate BitmapImage is built on every read.
        /// </summary>
        public ImageSource WatermarkImageSource => new BitmapImage(new Uri("pack://application:,,,/Privenex.Branding;component/Resources/PelvoZo/PelvoZoSplashScreen.png", UriKind.RelativeOrAbsolute));

        public ImageSource CornerLogoImageSource => null;

        public void OverrideDefaultDesignTheme(IResourceDictionaryRegister resourceDictionaryRegister)
        {
            // No theme override for now.
        }
    }
}
