/*
 * Exposes an AdditionalCameraOptions object as a dependency property on this user control, so a
 * parent can bind the options in and the control's markup can bind to them.
 */
using System.Windows;
using System.Windows.Controls;
using MideNia.Common.Options;

namespace MideNia.Common.Canvas.Views.Controls
{
    public partial class AdditionalOptions : UserControl
    {
        public AdditionalOptions()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Registered without metadata, so the default is null and bindings to it are one-way
        /// unless they state a mode.
        /// </summary>
        public static readonly DependencyProperty AdditionalCameraOptionsProperty = DependencyProperty.Register(
            nameof(AdditionalCameraOptions),
            typeof(AdditionalCameraOptions),
            typeof(AdditionalOptions));

        public AdditionalCameraOptions AdditionalCameraOptions
        {
            get => (AdditionalCameraOptions)GetValue(AdditionalCameraOptionsProperty);
            set => SetValue(AdditionalCameraOptionsProperty, value);
        }
    }
}
