namespace Privenex.Branding.Brands
{
    using System;
    using System.Windows.Media;
    using System.Windows.Media.Imaging;
    using Utils.Wpf.Common.Generic;

    /// <summary>
    /// Brand with RALVIRIO credentials.
    /// </summary>
    public class RalvirioBrand : IBrand
    {
        /// <summary>
        /// Gets the text for caption of main window.
        /// </summary>
        public string AppName => "Privenex";

        /// <summary>
        /// Shown on the about page; the caption and title are the same as in the other OEM brands
        /// shown.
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

        public ImageSource SplashScreenImageSource => new BitmapImage(new Uri("pack://application:,,,/Privenex.Branding;component/Resources/Ralvirio/RALVIRIO-Privenex.png"));

        public ImageSource WatermarkImageSource => new BitmapImage(new Uri("pack://application:,,,/Privenex.Branding;component/Resources/Ralvirio/RALVIRIO-logo.png"));

        /// <summary>
        /// Null, so no corner logo is shown.
        /// </summary>
        public ImageSource CornerLogoImageSource => null;

        /// <summary>
        /// Overrides the default or custom color scheme with RALVIRIO colors.
        /// </summary>
        /// <param name="resourceDictionaryRegister">The instance of
        /// <see cref="IResourceDictionaryRegister"/> in which can be the default color
        /// scheme replaced by new resource dictionary with another appropriate color
        /// scheme.</param>
        public void OverrideDefaultDesignTheme(IResourceDictionaryRegister resourceDictionaryRegister)
        {
            // LightTheme.xaml comes first, so that keys defined again in the brand colour file
            // added next override it.
            resourceDictionaryRegister.AddResourceDictionary(new Uri("pack://application:,,,/Privenex.Branding;component/Resources/LightTheme.xaml"));
            // Added last, so these colours take priority over the light theme for keys defined in
            // both.
            resourceDictionaryRegister.AddResourceDictionary(new Uri("pack://application:,,,/Privenex.Branding;component/Resources/Ralvirio/Colors.xaml"));
        }
    }
}
