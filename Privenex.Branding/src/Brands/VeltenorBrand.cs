/*
 * Supplies branding values for one licensed company. It has a fixed app name and an OEM about
 * title, and null support mail, window icon and corner logo. A single image file serves as both
 * splash and watermark. Its theme is the shared light theme followed by the brand's own colour
 * dictionary.
 */
using System;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using Utils.Wpf.Common.Generic;

namespace Privenex.Branding.Brands
{
    public class VeltenorBrand : IBrand
    {
        public string AppName => "Privenex";
        public string AboutPageTitle => "OEM version of Privenex software";
        public string SupportMail => null;
        public bool WatermarkAlignmentRightNotLeft => true;
        public bool WatermarkStretchUniformNotNone => true;
        public ImageSource WindowIcon => null;
        /// <summary>
        /// The same URI backs the watermark below, but each property read creates its own
        /// BitmapImage.
        /// </summary>
        public ImageSource SplashScreenImageSource => new BitmapImage(new Uri("pack://application:,,,/Privenex.Branding;component/Resources/Veltenor/Veltenor_no motto.png", UriKind.RelativeOrAbsolute));
        public ImageSource WatermarkImageSource => new BitmapImage(new Uri("pack://application:,,,/Privenex.Branding;component/Resources/Veltenor/Veltenor_no motto.png", UriKind.RelativeOrAbsolute));
        public ImageSource CornerLogoImageSource => null;

        /// <summary>
        /// The shared light theme is registered before the brand colours; keep this order when
        /// editing, as it decides which dictionary the register receives last.
        /// </summary>
        public void OverrideDefaultDesignTheme(IResourceDictionaryRegister resourceDictionaryRegister)
        {
            resourceDictionaryRegister.AddResourceDictionary(new Uri("pack://application:,,,/Privenex.Branding;component/Resources/LightTheme.xaml", UriKind.RelativeOrAbsolute));
            resourceDictionaryRegister.AddResourceDictionary(new Uri("pack://application:,,,/Privenex.Branding;component/Resources/Veltenor/Colors.xaml", UriKind.RelativeOrAbsolute));
        }
    }
}
