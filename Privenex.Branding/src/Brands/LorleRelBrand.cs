namespace Privenex.Branding.Brands
{
    using System;
    using System.Windows.Media;
    using System.Windows.Media.Imaging;
    using Utils.Wpf.Common.Generic;

    /// <summary>
    /// Brand with LorleRel credentials.
    /// </summary>
    internal class LorleRelBrand : IBrand
    {
        /// <summary>
        /// Gets the text for caption of main window.
        /// </summary>
        public string AppName => "TestVE";

        /// <summary>
        /// Shown on the about page; the caption is TestVE.
        /// </summary>
        public string AboutPageTitle => "TestVE software";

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

        /// <summary>
        /// The splash screen and the watermark use the same image file.
        /// </summary>
        public ImageSource SplashScreenImageSource => new BitmapImage(new Uri("pack://application:,,,/Privenex.Branding;component/Resources/LorleRel/lorlerel-logo-blk-bg.png"));

        public ImageSource WatermarkImageSource => new BitmapImage(new Uri("pack://application:,,,/Privenex.Branding;component/Resources/LorleRel/lorlerel-logo-blk-bg.png"));

        /// <summary>
        /// Null, so no corner logo is shown.
        /// </summary>
        public ImageSource CornerLogoImageSource => null;

        /// <summary>
        /// Overrides the default or custom color scheme with LorleRel colors.
        /// </summary>
        /// <param name="resourceDictionaryRegister">The instance of
        /// <see cref="IResourceDictionaryRegister"/> in which can be the default color
        /// scheme replaced by new resource dictionary with another appropriate color
        /// scheme.</param>
        public void OverrideDefaultDesignTheme(IResourceDictionaryRegister resourceDictionaryRegister)
        {
            // Only the brand colour file is added; LightTheme.xaml is not added first.
            resourceDictionaryRegister.AddResourceDictionary(new Uri("pack://application:,,,/Privenex.Branding;component/Resources/LorleRel/Colors.xaml"));
        }
    }
}
