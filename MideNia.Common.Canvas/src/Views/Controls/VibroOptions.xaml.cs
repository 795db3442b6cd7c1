/*
 * A user control that passes a VibrographyOptions object to its XAML through one dependency
 * property, with no logic of its own.
 */
using System.Windows;
using System.Windows.Controls;
using MideNia.Common.Options;

namespace MideNia.Common.Canvas.Views.Controls
{
    /// <summary>
    /// Interaction logic for VibroOptions.xaml
    /// </summary>
    public partial class VibroOptions : UserControl
    {
        /// <summary>
        /// Registered without metadata, so the value is null until it is set or bound.
        /// </summary>
        public static readonly DependencyProperty VibrographyOptionsProperty = DependencyProperty.Register(
            nameof(VibrographyOptions), typeof(VibrographyOptions), typeof(VibroOptions));

        public VibroOptions()
        {
            InitializeComponent();
        }

        public VibrographyOptions VibrographyOptions
        {
            get => (VibrographyOptions) GetValue(VibrographyOptionsProperty);
            set => SetValue(VibrographyOptionsProperty, value);
        }
    }
}
