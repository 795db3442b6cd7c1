using MideNia.Common.Resources;
using System.Windows;
using System.Windows.Controls;

namespace MideNia.Common.Options
{
    /// <summary>
    /// Interaction logic for the ScaleValidationOptionsSelector.xaml
    /// </summary>
    public partial class ScaleValidationOptionsSelector
    {
        /// <summary>
        /// Dependency property: the displayed unit suffix.
        /// </summary>
        public static readonly DependencyProperty UnitSuffixProperty = DependencyProperty.Register(
            nameof(UnitSuffix),
            typeof(string),
            typeof(ScaleValidationOptionsSelector),
            new PropertyMetadata());

        /// <summary>
        /// Initializes a new instance of the <see cref="ScaleValidationOptionsSelector"/> class.
        /// </summary>
        public ScaleValidationOptionsSelector()
        {
            // Builds the UserControl content from the XAML.
            InitializeComponent();
        }

        /// <summary>
        /// Gets or sets the unit suffix of the control.
        /// </summary>
        public string UnitSuffix
        {
            // Null until set, because the metadata gives no default value.
            get => (string)GetValue(UnitSuffixProperty);
            set => SetValue(UnitSuffixProperty, value);
        }
    }
}
