namespace Privenex.Branding.Brands
{
    using System;
    using System.Windows.Media;
    using System.Windows.Media.Imaging;
    using Utils.Wpf.Common.Generic;

    /// <summary>
    /// Brand with DorrelixSystems credentials.
    /// </summary>
    internal class DorrelixSystemsBrand : IBrand
    {
        /// <summary>
        /// Gets the text for caption of main window.
        /// </summary>
        public string AppName => "T-SAS";

        /// <summary>
        /// Shown on the about page; the caption comes from AppName above.
        /// </summary>
        public string AboutPageTitle => "T-SAS software";

        /// <summary>
        /// Null, so this brand gives no support e-mail address.
        /// </summary>
        public string SupportMail => null;

        /// <summary>
        /// True puts the watermark on the right side.
        /// </summary>
        public bool WatermarkAlignmentRightNotLeft => true;

        /// <summary>
        /// True scales the watermark uniformly, keeping its aspect ratio.
        /// </summary>
        public bool WatermarkStretchUniformNotNone => true;

        /// <summary>
        /// Each read builds a new BitmapImage from the pack URI. The icon must be built into this
        /// assembly as a Resource, or loading it fails.
        /// </summary>
        public ImageSource WindowIcon => new BitmapImage(new Uri("pack://application:,,,/Privenex.Branding;component/Resources/DorrelixSystems/T-SAS-20230309-135357.ico"));

        /// <summary>
        /// The splash screen and the watermark use the same image file.
        /// </summary>
        public ImageSource SplashScreenImageSource => new BitmapImage(new Uri("pack://application:,,,/Privenex.Branding;component/Resources/DorrelixSystems/T-SAS LOGO.png"));

        public ImageSource WatermarkImageSource => new BitmapImage(new Uri("pack://application:,,,/Privenex.Branding;component/Resources/DorrelixSystems/T-SAS LOGO.png"));

        /// <summary>
        /// Null, so this brand shows no corner logo.
        /// </summary>
        public ImageSource CornerLogoImageSource => null;

        /// <summary>
        /// Overrides the default or custom color scheme with DorrelixSystems colors.
        /// </summary>
        /// <param name="resourceDictionaryRegister">The instance of
        /// <see cref="IResourceDictionaryRegister"/> in which can be the default color
        /// scheme replaced by new resource dictionary with another appropriate color
        /// scheme.</param>
        public void OverrideDefaultDesignTheme(IResourceDictionaryRegister resourceDictionaryRegister)
        {
            // LightTheme.xaml is added first and the brand colours second. Keys defined in both
            // then resolve to the brand colours, if the register looks up later dictionaries
            // first, as merged WPF dictionaries do.
            resourceDictionaryRegister.AddResourceDictionary(new Uri("pack://application:,,,/Privenex.Branding;component/Resources/LightTheme.xaml"));
            resourceDictionaryRegister.AddResourceDictionary(new Uri("pack://application:,,,/Privenex.Branding;component/Resources/DorrelixSystems/Colors.xaml"));
        }
    }
}
