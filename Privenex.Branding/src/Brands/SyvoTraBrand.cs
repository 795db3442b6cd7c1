namespace Privenex.Branding.Brands
{
    using System;
    using System.Windows.Media;
    using System.Windows.Media.Imaging;
    using Utils.Wpf.Common.Generic;

    /// <summary>
    /// Brand with SyvoTra credentials.
    /// </summary>
    public class SyvoTraBrand : IBrand
    {
        /// <summary>
        /// Gets the text for caption of main window.
        /// </summary>
        public string AppName => "SyvoTra DefleX®";

        /// <summary>
        /// The about title spans two lines, split by Environment.NewLine.
        /// </summary>
        public string AboutPageTitle => "DefleX®" + Environment.NewLine + "powered by DorriRo technology";
       
        /// <summary>
        /// One of only two brands shown here that give a support address.
        /// </summary>
        public string SupportMail => "customer.care@syvotra.example";

        /// <summary>
        /// Both watermark flags are false, so the watermark is aligned left and is not stretched.
        /// </summary>
        public bool WatermarkAlignmentRightNotLeft => false;

        public bool WatermarkStretchUniformNotNone => false;

        /// <summary>
        /// Null, so no brand-specific window icon is set for this brand.
        /// </summary>
        public ImageSource WindowIcon => null;

        public ImageSource SplashScreenImageSource => new BitmapImage(new Uri("pack://application:,,,/Privenex.Branding;component/Resources/SyvoTra/tq_splashscreen.png"));

        public ImageSource WatermarkImageSource => new BitmapImage(new Uri("pack://application:,,,/Privenex.Branding;component/Resources/SyvoTra/DefleX_background.png"));

        /// <summary>
        /// Null, so no corner logo is shown.
        /// </summary>
        public ImageSource CornerLogoImageSource => null;

        /// <summary>
        /// Overrides the default or custom color scheme with SyvoTra colors.
        /// </summary>
        /// <param name="resourceDictionaryRegister">The instance of
        /// <see cref="IResourceDictionaryRegister"/> in which can be the default color
        /// scheme replaced by new resource dictionary with another appropriate color
        /// scheme.</param>
        public void OverrideDefaultDesignTheme(IResourceDictionaryRegister resourceDictionaryRegister)
        {
            // Only the brand colour file is added. LightTheme.xaml is not added first as some
            // other brands do, so any keys it sets stay at their defaults.
            resourceDictionaryRegister.AddResourceDictionary(
                new Uri("pack://application:,,,/Privenex.Branding;component/Resources/SyvoTra/Colors.xaml"));
        }
    }
}
