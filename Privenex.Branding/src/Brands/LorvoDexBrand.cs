/*
 * Supplies branding values for one licensed company. It has a fixed app name and an OEM about
 * title, and null support mail, window icon and corner logo. It takes separate splash and logo
 * images from its own folder, and a blue primary-colour dictionary is its only theme change. That
 * override is identical to another brand's, so an edit to one may need mirroring in the other.
 */
using System;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using Utils.Wpf.Common.Generic;

namespace Privenex.Branding.Brands
{
    public class LorvoDexBrand : IBrand
    {
        public string AppName => "Privenex";
        public string AboutPageTitle => "OEM version of Privenex software";
        public string SupportMail => null;
        public bool WatermarkAlignmentRightNotLeft => true;
        public bool WatermarkStretchUniformNotNone => true;
        public ImageSource WindowIcon => null;
        /// <summary>
        /// Every read decodes the pack resource into a new BitmapImage; the path must match a file
        /// compiled into the branding assembly.
        /// </summary>
        public ImageSource SplashScreenImageSource => new BitmapImage(new Uri("pack://application:,,,/Privenex.Branding;component/Resources/LorvoDex/splash.png", UriKind.RelativeOrAbsolute));
        public ImageSource WatermarkImageSource => new BitmapImage(new Uri("pack://application:,,,/Privenex.Branding;component/Resources/LorvoDex/logo.png", UriKind.RelativeOrAbsolute));
        public ImageSource CornerLogoImageSource => null;

        /// <summary>
        /// Depends on the MaterialDesignColors assembly being present, as BeltaVanBrand does.
        /// </summary>
        public void OverrideDefaultDesignTheme(IResourceDictionaryRegister resourceDictionaryRegister)
        {
            // Only the primary palette is registered; no light-theme dictionary is added ahead of
            // it.
            resourceDictionaryRegister.AddResourceDictionary(new Uri("pack://application:,,,/MaterialDesignColors;component/Themes/Recommended/Primary/MaterialDesignColor.Blue.xaml", UriKind.RelativeOrAbsolute));
        }
    }
}
