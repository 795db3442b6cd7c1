namespace Privenex.Branding
{
    using System.Windows.Media;
    using Utils.Wpf.Common.Generic;

    /// <summary>
    /// Gives one brand's caption, texts, images and colour override. SupportMail, WindowIcon and
    /// CornerLogoImageSource may be null, so callers must check them. The image getters shown build
    /// a new BitmapImage on every read, so callers should read each one once and keep it.
    /// </summary>
    public interface IBrand
    {
        /// <summary>
        /// Gets the text for caption of main window.
        /// </summary>
        string AppName { get; }

        /// <summary>
        /// Gets the text for caption of &quot;About...&quot; page.
        /// </summary>
        string AboutPageTitle { get; }

        /// <summary>
        /// Gets the support e-mail (if any).
        /// </summary>
        string SupportMail { get; }

        /// <summary>
        /// Gets a value indicating whether the watermark image(s), that has a non-zero <see
        /// cref="System.Windows.FrameworkElement.HorizontalAlignment"/>, is going to be
        /// aligned to the right, not left.
        /// </summary>
        bool WatermarkAlignmentRightNotLeft { get; }

        /// <summary>
        /// Gets a value indicating whether the watermark image(s) has parameters for that
        /// the scaling is Uniform, not None.
        /// </summary>
        bool WatermarkStretchUniformNotNone { get; }

        /// <summary>
        /// Gets the specific icon of application's window (if any).
        /// </summary>
        ImageSource WindowIcon { get; }

        /// <summary>
        /// Gets the image of splash screen.
        /// </summary>
        ImageSource SplashScreenImageSource { get; }

        /// <summary>
        /// Gets the image of watermark.
        /// </summary>
        ImageSource WatermarkImageSource { get; }

        /// <summary>
        /// Gets the OEM logo image from left corner.
        /// </summary>
        ImageSource CornerLogoImageSource { get; }

        /// <summary>
        /// Overrides the default or custom color scheme.
        /// </summary>
        /// <param name="resourceDictionaryRegister">The instance of
        /// <see cref="IResourceDictionaryRegister"/> in which can be the default color
        /// scheme replaced by new resource dictionary with another appropriate color scheme.
        /// </param>
        void OverrideDefaultDesignTheme(IResourceDictionaryRegister resourceDictionaryRegister);
    }
}
