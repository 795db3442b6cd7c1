/*
 * Supplies branding values for one licensed company. It has a fixed app name and an OEM about
 * title, and null support mail, window icon and corner logo. It uses two images from its own
 * folder, one for the splash and one for the watermark, and a blue primary palette as its only
 * theme change.
 */
using System;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using Utils.Wpf.Common.Generic;

namespace Privenex.Branding.Brands
{
    public class BeltaVanBrand : IBrand
    {
        public string AppName => "Privenex";
        public string AboutPageTitle => "OEM version of Privenex software";
        public string SupportMail => null;
        public bool WatermarkAlignmentRightNotLeft => true;
        public bool WatermarkStretchUniformNotNone => true;
        public ImageSource WindowIcon => null;
        /// <summary>
        /// A getter, not a field, so every read creates a new BitmapImage from the pack URI.
        /// </summary>
        public ImageSource SplashScreenImageSource => new BitmapImage(new Uri("pack://application:,,,/Privenex.Branding;component/Resources/BeltaVan/FBLogo.png", UriKind.RelativeOrAbsolute));
        public ImageSource WatermarkImageSource => new BitmapImage(new Uri("pack://application:,,,/Privenex.Branding;component/Resources/BeltaVan/FBLogoStretch.png", UriKind.RelativeOrAbsolute));
        public ImageSource CornerLogoImageSource => null;

        public void OverrideDefaultDesignTheme(IResourceDictionaryRegister resourceDictionaryRegister)
        {
            // Unlike brands that start with the shared light theme, this one adds only a
            // primary-colour dictionary from the MaterialDesignColors assembly. That library must
            // be loadable at run time or the URI cannot resolve.
            resourceDictionaryRegister.AddResourceDictionary(new Uri("pack://application:,,,/MaterialDesignColors;component/Themes/Recommended/Primary/MaterialDesignColor.Blue.xaml", UriKind.RelativeOrAbsolute));
        }
    }
}
