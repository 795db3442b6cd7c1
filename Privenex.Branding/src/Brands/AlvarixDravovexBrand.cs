/*
 * Supplies branding values for one licensed company. It has a fixed app name and an OEM about
 * title, and no support mail, window icon or corner logo. It takes separate splash and watermark
 * images from its own resource folder, and builds its theme from the shared light theme plus its
 * own colour dictionary.
 */
using System;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using Utils.Wpf.Common.Generic;

namespace Privenex.Branding.Brands
{
    internal class AlvarixDravovexBrand : IBrand
    {
        public string AppName => "Privenex";
        public string AboutPageTitle => "OEM version of Privenex software";
        public string SupportMail => null;
        public bool WatermarkAlignmentRightNotLeft => true;
        public bool WatermarkStretchUniformNotNone => true;
        public ImageSource WindowIcon => null;
        /// <summary>
        /// Each read builds a new BitmapImage from a pack URI into the branding assembly, so the
        /// path must match a resource compiled there. Callers needing one shared image should read
        /// once and keep it.
        /// </summary>
        public ImageSource SplashScreenImageSource => new BitmapImage(new Uri("pack://application:,,,/Privenex.Branding;component/Resources/alvarix-DRAVOVEX/7005-0051--ALVARIX-Logo2018-CMYK-IK-splash.png", UriKind.RelativeOrAbsolute));
        public ImageSource WatermarkImageSource => new BitmapImage(new Uri("pack://application:,,,/Privenex.Branding;component/Resources/alvarix-DRAVOVEX/7005-0051--ALVARIX-Logo2018-CMYK-IK.png", UriKind.RelativeOrAbsolute));
        public ImageSource CornerLogoImageSource => null;

        /// <summary>
        /// The shared light theme goes in first and the brand colour file second. Swapping the
        /// calls changes which dictionary the register receives last.
        /// </summary>
        public void OverrideDefaultDesignTheme(IResourceDictionaryRegister resourceDictionaryRegister)
        {
            resourceDictionaryRegister.AddResourceDictionary(new Uri("pack://application:,,,/Privenex.Branding;component/Resources/LightTheme.xaml", UriKind.RelativeOrAbsolute));
            resourceDictionaryRegister.AddResourceDictionary(new Uri("pack://application:,,,/Privenex.Branding;component/Resources/alvarix-DRAVOVEX/Colors.xaml", UriKind.RelativeOrAbsolute));
        }
    }
}
