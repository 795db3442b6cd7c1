/*
 * Neutral branding whose about title just repeats the app name. It has no support mail, window
 * icon or corner logo, and a single GIF serves as both splash and watermark. Its theme override
 * registers no dictionaries.
 */
using System;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using Utils.Wpf.Common.Generic;

namespace Privenex.Branding.Brands
{
    internal class BlankOemBrand : IBrand
    {
        public string AppName => "Privenex";
        public string AboutPageTitle => "Privenex";

        public string SupportMail => null;
        public bool WatermarkAlignmentRightNotLeft => true;

        public bool WatermarkStretchUniformNotNone => true;

        public ImageSource WindowIcon => null;

        /// <summary>
        /// Splash and watermark point at the same resource, but each property read still creates
        /// its own BitmapImage.
        /// </summary>
        public ImageSource SplashScreenImageSource => new BitmapImage(new Uri("pack://application:,,,/Privenex.Branding;component/Resources/BlankOem/PrivenexSplashNoCompany.gif", UriKind.RelativeOrAbsolute));

        public ImageSource WatermarkImageSource => new BitmapImage(new Uri("pack://application:,,,/Privenex.Branding;component/Resources/BlankOem/PrivenexSplashNoCompany.gif", UriKind.RelativeOrAbsolute));

        public ImageSource CornerLogoImageSource => null;

        public void OverrideDefaultDesignTheme(IResourceDictionaryRegister resourceDictionaryRegister)
        {
            // No theme override for now.
        }
    }
}
