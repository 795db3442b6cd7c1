namespace Privenex.Branding.Brands
{
    using System;
    using System.Windows.Media;
    using System.Windows.Media.Imaging;
    using Utils.Wpf.Common.Generic;

    /// <summary>
    /// Brand with ElneRio credentials.
    /// </summary>
    internal class ElneRioBrand : IBrand
    {
        /// <summary>
        /// Gets the text for caption of main window.
        /// </summary>
        public string AppName => "Privenex";

        /// <summary>
        /// The caption and about title are the same as in several other OEM brands shown.
        /// </summary>
        public string AboutPageTitle => "OEM version of Privenex software";

        /// <summary>
        /// Null, so no support e-mail address is given.
        /// </summary>
        public string SupportMail => null;

        /// <summary>
        /// The watermark is placed on the right and scaled uniformly.
        /// </summary>
        public bool WatermarkAlignmentRightNotLeft => true;

        public bool WatermarkStretchUniformNotNone => true;

        /// <summary>
        /// Null, so no brand-specific icon is set.
        /// </summary>
        public ImageSource WindowIcon => null;

        public ImageSource SplashScreenImageSource => new BitmapImage(new Uri("pack://application:,,,/Privenex.Branding;component/Resources/ElneRio/3R splashscreen i3.png"));

        /// <summary>
        /// The watermark comes from the DorriRo resource folder, not from this brand's own folder.
        /// </summary>
        public ImageSource WatermarkImageSource => new BitmapImage(new Uri("pack://application:,,,/Privenex.Branding;component/Resources/DorriRo/PrivenexSplashScreen.png"));

        /// <summary>
        /// Null, so no corner logo is shown.
        /// </summary>
        public ImageSource CornerLogoImageSource => null;

        /// <summary>
        /// Overrides the default or custom color scheme with ElneRio colors.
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
