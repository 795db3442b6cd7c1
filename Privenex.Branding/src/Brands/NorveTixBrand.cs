namespace Privenex.Branding.Brands
{
    using System;
    using System.Windows.Media;
    using System.Windows.Media.Imaging;
    using Utils.Wpf.Common.Generic;

    /// <summary>
    /// Brand with NorveTix credentials.
    /// </summary>
    public class NorveTixBrand : IBrand
    {
        /// <summary>
        /// Gets the text for caption of main window.
        /// </summary>
        public string AppName => "VEX";

        /// <summary>
        /// Shown on the about page; the caption is VEX.
        /// </summary>
        public string AboutPageTitle => "VEX software";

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
        /// The icon is an .ico file, which must be built into this assembly as a Resource.
        /// </summary>
        public ImageSource WindowIcon => new BitmapImage(new Uri("pack://application:,,,/Privenex.Branding;component/Resources/NorveTix/WB-icon.ico"));

        public ImageSource SplashScreenImageSource => new BitmapImage(new Uri("pack://application:,,,/Privenex.Branding;component/Resources/NorveTix/WB.png"));

        public ImageSource WatermarkImageSource => new BitmapImage(new Uri("pack://application:,,,/Privenex.Branding;component/Resources/NorveTix/WB-LOGO.png"));

        /// <summary>
        /// Null, so no corner logo is shown.
        /// </summary>
        public ImageSource CornerLogoImageSource => null;

        /// <summary>
        /// Overrides the default or custom color scheme with NorveTix colors.
        /// </summary>
        /// <param name="resourceDictionaryRegister">The instance of
        /// <see cref="IResourceDictionaryRegister"/> in which can be the default color
        /// scheme replaced by new resource dictionary with another appropriate color
        /// scheme.</param>
        public void OverrideDefaultDesignTheme(IResourceDictionaryRegister resourceDictionaryRegister)
        {
            // Only the brand colour file is added; LightTheme.xaml is not added first.
            resourceDictionaryRegister.AddResourceDictionary(new Uri("pack://application:,,,/Privenex.Branding;component/Resources/NorveTix/Colors.xaml"));
        }
    }
}
