/*
 * About page control that takes its data context from the about view model and takes its
 * watermark, corner logo, title and support mail from the brand, exposing them as dependency
 * properties for the XAML to bind. The support line is collapsed when the brand gives no usable
 * mail address. Clicking the mail link passes a mailto URI to Process.Start, and a failure there
 * is logged instead of thrown.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Diagnostics;
using System.Windows.Media;
using Utils.Logger;
using Privenex.Branding;
using MideNia.Main.ViewModels;


namespace MideNia.Main.Views
{
    /// <summary>
    /// Interaction logic for AboutPage.xaml
    /// </summary>
    public partial class AboutPage : UserControl
    {
        /// <summary>
        /// Shared logger, used only when the mail client cannot be started.
        /// </summary>
        private static readonly ILogger Log = LogManager.GetLogger(typeof(AboutPage));

        public AboutPage(IAboutViewModel viewModel, IBrand brand)
        {
            InitializeComponent();
            DataContext = viewModel;

            // Each brand flag picks one of two values: true gives Right alignment and Uniform
            // stretch, false gives Left and None.
            WatermarkImageAlignmentX = brand.WatermarkAlignmentRightNotLeft ? AlignmentX.Right : AlignmentX.Left;
            WatermarkImageStretch = brand.WatermarkStretchUniformNotNone ? Stretch.Uniform : Stretch.None;
            WatermarkImageSource = brand.WatermarkImageSource;
            CornerLogoImageSource = brand.CornerLogoImageSource;
            Title = brand.AboutPageTitle;

            // Stored before the visibility check below, which reads the property back.
            SupportMail = brand.SupportMail;

            // Null, empty or whitespace-only mail, for example "  ", collapses the support text
            // block.
            SupportTextBlock.Visibility = string.IsNullOrWhiteSpace(SupportMail) ? Visibility.Collapsed : Visibility.Visible;
        }

        /// <summary>
        /// Defaults to Right until the constructor overwrites it from the brand.
        /// </summary>
        public static readonly DependencyProperty WatermarkImageAlignmentXProperty = DependencyProperty.Register(
           "WatermarkImageAlignmentX", typeof(AlignmentX), typeof(AboutPage), 
           new PropertyMetadata(AlignmentX.Right));

        public AlignmentX WatermarkImageAlignmentX
        {
            get => (AlignmentX) GetValue(WatermarkImageAlignmentXProperty);
            set => SetValue(WatermarkImageAlignmentXProperty, value);
        }

        public static readonly DependencyProperty WatermarkImageStretchProperty = DependencyProperty.Register(
           "WatermarkImageStretch", typeof(Stretch), typeof(AboutPage), 
            new PropertyMetadata(Stretch.Uniform));

        public Stretch WatermarkImageStretch
        {
            get => (Stretch) GetValue(WatermarkImageStretchProperty);
            set => SetValue(WatermarkImageStretchProperty, value);
        }

        public static readonly DependencyProperty WatermarkImageSourceProperty = DependencyProperty.Register(
           "WatermarkImageSource", typeof(ImageSource), typeof(AboutPage), new PropertyMetadata(default(ImageSource)));

        public ImageSource WatermarkImageSource
        {       
            get => (ImageSource)GetValue(WatermarkImageSourceProperty);
            set => SetValue(WatermarkImageSourceProperty, value);
        }

        public static readonly DependencyProperty CornerLogoImageSourceProperty = DependencyProperty.Register(
           "CornerLogoImageSource", typeof(ImageSource), typeof(AboutPage), new PropertyMetadata(default(ImageSource)));
        public ImageSource CornerLogoImageSource
        {
            get => (ImageSource)GetValue(CornerLogoImageSourceProperty);
            set => SetValue(CornerLogoImageSourceProperty, value);
        }

        /// <summary>
        /// This default title applies only until the constructor assigns the brand's title.
        /// </summary>
        public static readonly DependencyProperty TitleProperty = DependencyProperty.Register(
           "Title", typeof(string), typeof(AboutPage), new PropertyMetadata("Privenex"));
        public string Title
        {
            get => (string)GetValue(TitleProperty);
            set => SetValue(TitleProperty, value);
        }

        /// <summary>
        /// Registered without metadata, so the default is null until the brand value is set.
        /// </summary>
        public static readonly DependencyProperty SupportMailProperty = DependencyProperty.Register(
           "SupportMail", typeof(string), typeof(AboutPage));
        public string SupportMail
        {
            get => (string)GetValue(SupportMailProperty);
            set => SetValue(SupportMailProperty, value);
        }

        private void MailOnClick(object sender, RoutedEventArgs e)
        {
            try
            {
                Process.Start("mailto:" + SupportMail);

                e.Handled = true;
            }
            catch (Exception ex)
            {
                Log.Error("Cannot start e-mail client.", ex);
            }
        }

        /// <summary>
        /// Scrolls the loaded text box to its end so its last line is in view.
        /// </summary>
        private void TextBoxOnLoaded(object sender, EventArgs e)
        {
            ((TextBox)sender).ScrollToEnd();
        }
    }

}
