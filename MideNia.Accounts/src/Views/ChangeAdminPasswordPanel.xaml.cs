/*
 * Code-behind for the change-password panel. It sets the view model as DataContext and copies
 * brand settings into four dependency properties that style the watermark and corner logo.
 * PasswordBox.Password is not a dependency property and cannot be bound, so each PasswordChanged
 * handler copies its box's text into the matching view-model property. OnLoaded copies the
 * view-model values back into the boxes.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using Privenex.Branding;
using MideNia.Accounts.ViewModels;

namespace MideNia.Accounts.Views
{
    /// <summary>
    /// Interaction logic for ChangeAdminPasswordPanel.xaml
    /// </summary>
    public partial class ChangeAdminPasswordPanel
    {
        public ChangeAdminPasswordPanel(IChangeAdminPasswordViewModel viewModel, IBrand brand)
        {
            InitializeComponent();
            DataContext = viewModel;
            // Brand flags map to enums: true gives Right and Uniform, false gives Left and None.
            // These values replace the registered defaults.
            WatermarkImageAlignmentX = brand.WatermarkAlignmentRightNotLeft ? AlignmentX.Right : AlignmentX.Left;
            WatermarkImageStretch = brand.WatermarkStretchUniformNotNone ? Stretch.Uniform : Stretch.None;
            WatermarkImageSource = brand.WatermarkImageSource;
            CornerLogoImageSource = brand.CornerLogoImageSource;
            // Focus and the password values are applied in Loaded because the boxes must be in the
            // visual tree for focus to take effect.
            Loaded += OnLoaded;
        }

        /// <summary>
        /// The Right default shows only until the constructor assigns the brand's value.
        /// </summary>
        public static readonly DependencyProperty WatermarkImageAlignmentXProperty = DependencyProperty.Register(nameof(WatermarkImageAlignmentX), typeof(AlignmentX), typeof(ChangeAdminPasswordPanel), new PropertyMetadata(AlignmentX.Right));

        public AlignmentX WatermarkImageAlignmentX
        {
            get => (AlignmentX)GetValue(WatermarkImageAlignmentXProperty);
            set => SetValue(WatermarkImageAlignmentXProperty, value);
        }

        public static readonly DependencyProperty WatermarkImageStretchProperty = DependencyProperty.Register(nameof(WatermarkImageStretch), typeof(Stretch), typeof(ChangeAdminPasswordPanel), new PropertyMetadata(Stretch.Uniform));

        public Stretch WatermarkImageStretch
        {
            get => (Stretch)GetValue(WatermarkImageStretchProperty);
            set => SetValue(WatermarkImageStretchProperty, value);
        }

        public static readonly DependencyProperty WatermarkImageSourceProperty = DependencyProperty.Register(nameof(WatermarkImageSource), typeof(ImageSource), typeof(ChangeAdminPasswordPanel));

        public ImageSource WatermarkImageSource
        {
            get => (ImageSource)GetValue(WatermarkImageSourceProperty);
            set => SetValue(WatermarkImageSourceProperty, value);
        }

        public static readonly DependencyProperty CornerLogoImageSourceProperty = DependencyProperty.Register(nameof(CornerLogoImageSource), typeof(ImageSource), typeof(ChangeAdminPasswordPanel));

        public ImageSource CornerLogoImageSource
        {
            get => (ImageSource)GetValue(CornerLogoImageSourceProperty);
            set => SetValue(CornerLogoImageSourceProperty, value);
        }

        private void OnLoaded(object sender, RoutedEventArgs e)
        {
            // Puts the caret in the first field when the page opens.
            CurrentPassword.Focus();

            // Setting each Password raises PasswordChanged, so the handlers below write the same
            // value straight back to the view model.
            var viewModel = (IChangeAdminPasswordViewModel)DataContext;
            CurrentPassword.Password = viewModel.CurrentPassword;
            NewPassword.Password = viewModel.NewPassword;
            ConfirmPassword.Password = viewModel.ConfirmPassword;
        }

        /// <summary>
        /// Runs on each change to the box and keeps the view model's field current for the
        /// validation in ApplyNewPassword.
        /// </summary>
        private void OnCurrentPasswordChanged(object sender, RoutedEventArgs e)
        {
            ((IChangeAdminPasswordViewModel)DataContext).CurrentPassword = CurrentPassword.Password;
        }

        private void OnNewPasswordChanged(object sender, RoutedEventArgs e)
        {
            ((IChangeAdminPasswordViewModel)DataContext).NewPassword = NewPassword.Password;
        }

        private void OnConfirmPasswordChanged(object sender, RoutedEventArgs e)
        {
            ((IChangeAdminPasswordViewModel)DataContext).ConfirmPassword = ConfirmPassword.Password;
        }
    }
}
