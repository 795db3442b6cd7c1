namespace Privenex.Branding.Brands
{
    using System;
    using System.Windows.Media;
    using System.Windows.Media.Imaging;
    using Utils.Wpf.Common.Generic;

    /// <summary>
    /// Brand with DorriRo credentials.
    /// </summary>
    internal class DorriRoBrand : IBrand
    {
        /// <summary>
        /// Gets the text for caption of main window.
        /// </summary>
        public string AppName => "Privenex";

        /// <summary>
        /// The about title names DorriRo, unlike the generic OEM title used by several other
        /// brands.
        /// </summary>
        public string AboutPageTitle => "Privenex by DorriRo s.r.o.";
       
        /// <summary>
        /// One of only two brands shown that give a support address.
        /// </summary>
        public string SupportMail => "tecs@dorriro.example";

        /// <summary>
        /// The watermark is placed on the right and scaled uniformly.
        /// </summary>
        public bool WatermarkAlignmentRightNotLeft => true;

        public bool WatermarkStretchUniformNotNone => true;

        /// <summary>
        /// Null, so no brand-specific icon is set.
        /// </summary>
        public ImageSource WindowIcon => null;

        public ImageSource SplashScreenImageSource => new BitmapImage(new Uri("pack://application:,,,/Privenex.Branding;component/Resources/DorriRo/PrivenexSplashScreen.png"));

        /// <summary>
        /// The splash screen and the watermark use the same image file.
        /// </summary>
        public ImageSource WatermarkImageSource => new BitmapImage(new Uri("pack://application:,,,/Privenex.Branding;component/Resources/DorriRo/PrivenexSplashScreen.png"));

        /// <summary>
        /// Null, so no corner logo is shown.
        /// </summary>
        public ImageSource CornerLogoImageSource => null;

        /// <summary>
        /// Overrides the default or custom color scheme with DorriRo colors.
        /// </summary>
        /// <param name="resourceDictionaryRegister">The instance of
        /// <see cref="IResourceDictionaryRegister"/> in which can be the default color
        /// scheme replaced by new resource dictionary with another appropriate color
        /// scheme.</param>
        public void OverrideDefaultDesignTheme(IResourceDictionaryRegister resourceDictionaryRegister)
        {
        }
    }
}
