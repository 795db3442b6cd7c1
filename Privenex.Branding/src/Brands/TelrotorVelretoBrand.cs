/*
 * Supplies branding values for one licensed company. It has a fixed app name and an OEM about
 * title, and no support mail, window icon or corner logo. Its splash and watermark are distinct
 * images from its own folder. Its theme is the shared light theme followed by a brand colour
 * dictionary, the same pattern as two other brands.
 */
using System;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using Utils.Wpf.Common.Generic;

namespace Privenex.Branding.Brands
{
    public class TelrotorVelretoBrand : IBrand
    {
        public string AppName => "Privenex";
        public string AboutPageTitle => "OEM version of Privenex software";
        public string SupportMail => null;
        public bool WatermarkAlignmentRightNotLeft => true;
        public bool WatermarkStretchUniformNotNone => true;
        public ImageSource WindowIcon => null;
        /// <summary>
        /// Getter rather than stored value, so each read creates a new BitmapImage from the pack
        /// URI; the resource must exist in the branding assembly.
        /// </summary>
        public ImageSource SplashScreenImageSource => new BitmapImage(new Uri("pack://application:,,,/Privenex.Branding;component/Resources/TelrotorVelreto/HP-Privenex.png", UriKind.RelativeOrAbsolute));
        public ImageSource WatermarkImageSource => new BitmapImage(new Uri("pack://application:,,,/Privenex.Branding;component/Resources/TelrotorVelreto/HP-LOGO.png", UriKind.RelativeOrAbsolute));
        public ImageSource CornerLogoImageSource => null;

        /// <summary>
        /// Two dictionaries in a fixed order: the shared light theme, then this brand's colours.
        /// Reordering the calls changes which one the register receives last.
        /// </summary>
        public void OverrideDefaultDesignTheme(IResourceDictionaryRegister resourceDictionaryRegister)
        {
            resourceDictionaryRegister.AddResourceDictionary(new Uri("pack://application:,,,/Privenex.Branding;component/Resources/LightTheme.xaml", UriKind.RelativeOrAbsolute));
            resourceDictionaryRegister.AddResourceDictionary(new Uri("pack://application:,,,/Privenex.Branding;component/Resources/TelrotorVelreto/Colors.xaml", UriKind.RelativeOrAbsolute));
        }
    }
}
