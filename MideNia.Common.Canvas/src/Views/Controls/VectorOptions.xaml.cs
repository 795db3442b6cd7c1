/*
 * A user control that passes a VectorDisplayOptions object to its XAML through one dependency
 * property, with no logic of its own.
 */
using System.Windows;
using System.Windows.Controls;
using MideNia.Common.Options;

namespace MideNia.Common.Canvas.Views.Controls
{
    /// <summary>
    /// Interaction logic for VectorOptions.xaml
    /// </summary>
    public partial class VectorOptions : UserControl
    {
        /// <summary>
        /// Registered without metadata, so the value is null until it is set or bound.
        /// </summary>
        public static readonly DependencyProperty VectorDisplayOptionsProperty = DependencyProperty.Register(
            nameof(VectorDisplayOptions), typeof(VectorDisplayOptions), typeof(VectorOptions));

        public VectorOptions()
        {
            InitializeComponent();
        }

        public VectorDisplayOptions VectorDisplayOptions
        {
            get => (VectorDisplayOptions) GetValue(VectorDisplayOptionsProperty);
            set => SetValue(VectorDisplayOptionsProperty, value);
        }
    }
}
