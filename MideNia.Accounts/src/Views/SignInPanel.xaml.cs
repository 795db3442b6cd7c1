/*
 * Code-behind for the sign-in panel. It requires a non-null view model as DataContext and maps
 * brand settings into watermark and corner-logo dependency properties. PasswordBox.Password cannot
 * be bound, so the box and the view model's Password are synced by hand: the change handler copies
 * the box outward, and OnLoaded copies the view model's value in.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using Privenex.Branding;
using MideNia.Accounts.ViewModels;

namespace MideNia.Accounts.Views
{
    /// <summary>
    /// Interaction logic for SignInPanel.xaml
    /// </summary>
    public partial class SignInPanel
    {
        public SignInPanel(ISignInPanelViewModel viewModel, IBrand brand)
        {
            InitializeComponent();
            // A null view model throws ArgumentNullException here, after InitializeComponent has
            // already run.
            DataContext = viewModel ?? throw new ArgumentNullException(nameof(viewModel));
            // A true flag gives Right, false gives Left. Stretch follows the same pattern with
            // Uniform or None.
            WatermarkImageAlignmentX = brand.WatermarkAlignmentRightNotLeft ? AlignmentX.Right : AlignmentX.Left;
            WatermarkImageStretch = brand.WatermarkStretchUniformNotNone ? Stretch.Uniform : Stretch.None;
            WatermarkImageSource = brand.WatermarkImageSource;
            CornerLogoImageSource = brand.CornerLogoImageSource;
            Loaded += OnLoaded;
        }

        /// <summary>
        /// The registered default is Right, but the constructor always overwrites it from the
        /// brand.
        /// </summary>
        public static readonly DependencyProperty WatermarkImageAlignmentXProperty = DependencyProperty.Register(nameof(WatermarkImageAlignmentX), typeof(AlignmentX), typeof(SignInPanel), new PropertyMetadata(AlignmentX.Right));

        public AlignmentX WatermarkImageAlignmentX
        {
            get => (AlignmentX)GetValue(WatermarkImageAlignmentXProperty);
            set => SetValue(WatermarkImageAlignmentXProperty, value);
        }

        public static readonly DependencyProperty WatermarkImageStretchProperty = DependencyProperty.Register(nameof(WatermarkImageStretch), typeof(Stretch), typeof(SignInPanel), new PropertyMetadata(Stretch.Uniform));

        public Stretch WatermarkImageStretch
        {
            get => (Stretch)GetValue(WatermarkImageStretchProperty);
            set => SetValue(WatermarkImageStretchProperty, value);
        }

        /// <summary>
        /// This has no registered default, so it stays null unless the brand provides an image.
        /// </summary>
        public static readonly DependencyProperty WatermarkImageSourceProperty = DependencyProperty.Register(nameof(WatermarkImageSource), typeof(ImageSource), typeof(SignInPanel));

        public ImageSource WatermarkImageSource
        {
            get => (ImageSource)GetValue(WatermarkImageSourceProperty);
            set => SetValue(WatermarkImageSourceProperty, value);
        }

        public static readonly DependencyProperty CornerLogoImageSourceProperty = DependencyProperty.Register(nameof(CornerLogoImageSource), typeof(ImageSource), typeof(SignInPanel));

        public ImageSource CornerLogoImageSource
        {
            get => (ImageSource)GetValue(CornerLogoImageSourceProperty);
            set => SetValue(CornerLogoImageSourceProperty, value);
        }

        private void OnLoaded(object sender, RoutedEventArgs e)
        {
            // Focus is set here, not in the constructor, because the box must be loaded to take
            // focus.
            PasswordBox.Focus();

            var viewModel = (ISignInPanelViewModel)DataContext;
            // Restores any password the view model still holds when the panel loads again. Setting
            // it raises PasswordChanged, which writes the value back.
            PasswordBox.Password = viewModel.Password;
        }

        /// <summary>
        /// Fires on every change, including the assignment in OnLoaded.
        /// </summary>
        private void PasswordBoxOnPasswordChanged(object sender, RoutedEventArgs e)
        {
            ((ISignInPanelViewModel)DataContext).Password = PasswordBox.Password;
        }
    }
}
