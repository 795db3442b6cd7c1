namespace Privenex.Branding.Brands
{
    using System;
    using System.Windows.Media;
    using System.Windows.Media.Imaging;
    using Utils.Wpf.Common.Generic;

    /// <summary>
    /// Brand with ELNETEC credentials.
    /// </summary>
    internal class ElnetecBrand : IBrand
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

        public ImageSource SplashScreenImageSource => new BitmapImage(new Uri("pack://application:,,,/Privenex.Branding;component/Resources/Elnetec/ELNETEC-Privenex.png"));

        /// <summary>
        /// The watermark and the corner logo use two different logo files.
        /// </summary>
        public ImageSource WatermarkImageSource => new BitmapImage(new Uri("pack://application:,,,/Privenex.Branding;component/Resources/Elnetec/ELNETEC-LOGO-2.png"));

        /// <summary>
        /// This is the only brand shown that supplies a corner logo; every other brand returns null
        /// here.
        /// </summary>
        public ImageSource CornerLogoImageSource => new BitmapImage(new Uri("pack://application:,,,/Privenex.Branding;component/Resources/Elnetec/ELNETEC-LOGO-1.png"));

        /// <summary>
        /// Overrides the default or custom color scheme with ELNETEC colors.
        /// </summary>
        /// <param name="resourceDictionaryRegister">The instance of
        /// <see cref="IResourceDictionaryRegister"/> in which can be the default color
        /// scheme replaced by new resource dictionary with another appropriate color
        /// scheme.</param>
        public void OverrideDefaultDesignTheme(IResourceDictionaryRegister resourceDictionaryRegister)
        {
            // The light theme is added first, then the palette.
            resourceDictionaryRegister.AddResourceDictionary(new Uri("pack://application:,,,/Privenex.Branding;component/Resources/LightTheme.xaml"));
            // The red primary palette is added after the light theme, so it wins for keys defined
            // in both.
            resourceDictionaryRegister.AddResourceDictionary(new Uri("pack://application:,,,/MaterialDesignColors;component/Themes/Recommended/Primary/MaterialDesignColor.Red.xaml"));
        }
    }
}
