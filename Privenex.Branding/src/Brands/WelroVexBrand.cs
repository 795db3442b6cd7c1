/*
 * Supplies branding values for one licensed company. It has a fixed app name and an OEM about
 * title, and no support mail, window icon or corner logo. It uses separate splash and watermark
 * images from its own folder. Its theme change is the shared light theme alone.
 */
using System;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using Utils.Wpf.Common.Generic;

namespace Privenex.Branding.Brands
{
    public class WelroVexBrand : IBrand
    {
        public string AppName => "Privenex";
        public string AboutPageTitle => "OEM version of Privenex software";
        public string SupportMail => null;
        public bool WatermarkAlignmentRightNotLeft => true;
        public bool WatermarkStretchUniformNotNone => true;
        public ImageSource WindowIcon => null;
        /// <summary>
        /// Every read builds a new BitmapImage; the file name must match the compiled resource
        /// exactly.
        /// </summary>
        public ImageSource SplashScreenImageSource => new BitmapImage(new Uri("pack://application:,,,/Privenex.Branding;component/Resources/WelroVex/F+T-splash.png", UriKind.RelativeOrAbsolute));
        public ImageSource WatermarkImageSource => new BitmapImage(new Uri("pack://application:,,,/Privenex.Branding;component/Resources/WelroVex/F+T.png", UriKind.RelativeOrAbsolute));
        public ImageSource CornerLogoImageSource => null;

        public void OverrideDefaultDesignTheme(IResourceDictionaryRegister resourceDictionaryRegister)
        {
            // Only the shared light theme is added; no brand colour dictionary follows it, unlike
            // brands that pair the two.
            resourceDictionaryRegister.AddResourceDictionary(new Uri("pack://application:,,,/Privenex.Branding;component/Resources/LightTheme.xaml", UriKind.RelativeOrAbsolute));
        }
    }
}
