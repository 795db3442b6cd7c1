/*
 * Code-behind for a user control that edits a width and a height in whole pixels. It exposes them
 * as int dependency properties for XAML binding, alongside minimum values and a same-size flag.
 * Every int starts at 1 and the flag starts at true. The setters pass values through unchanged,
 * and nothing in this class relates WidthPx or HeightPx to the minimums or to KeepSameSize.
 */
using System.Windows;
using System.Windows.Controls;

namespace MideNia.Common.Controls.Views
{
    /// <summary>
    /// Interaction logic for OddSizeEditor.xaml
    /// </summary>
    public partial class OddSizeEditor : UserControl
    {
        public OddSizeEditor()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Registered with plain PropertyMetadata, so bindings to it default to one-way;
        /// MinHeightPx below is registered the same way.
        /// </summary>
        public static readonly DependencyProperty MinWidthPxProperty = DependencyProperty.Register(
            "MinWidthPx", typeof(int), typeof(OddSizeEditor), new PropertyMetadata(1));

        public int MinWidthPx
        {
            get { return (int)GetValue(MinWidthPxProperty); }
            set { SetValue(MinWidthPxProperty, value); }
        }

        public static readonly DependencyProperty MinHeightPxProperty = DependencyProperty.Register(
            "MinHeightPx", typeof(int), typeof(OddSizeEditor), new PropertyMetadata(1));

        public int MinHeightPx
        {
            get { return (int)GetValue(MinHeightPxProperty); }
            set { SetValue(MinHeightPxProperty, value); }
        }

        /// <summary>
        /// Binds two-way by default and pushes each change to the source at once rather than
        /// waiting for focus loss, so a bound view model sees every change as soon as it happens.
        /// </summary>
        public static readonly DependencyProperty WidthPxProperty = DependencyProperty.Register(
            "WidthPx", typeof(int), typeof(OddSizeEditor),
            new FrameworkPropertyMetadata(1)
            {
                BindsTwoWayByDefault = true,
                DefaultUpdateSourceTrigger = System.Windows.Data.UpdateSourceTrigger.PropertyChanged
            });

        public int WidthPx
        {
            get { return (int)GetValue(WidthPxProperty); }
            set { SetValue(WidthPxProperty, value); }
        }

        /// <summary>
        /// Also two-way by default, but with no override of the update trigger, unlike WidthPx and
        /// HeightPx.
        /// </summary>
        public static readonly DependencyProperty KeepSameSizeProperty = DependencyProperty.Register(
            "KeepSameSize", typeof(bool), typeof(OddSizeEditor), new FrameworkPropertyMetadata(true,
            FrameworkPropertyMetadataOptions.BindsTwoWayByDefault));

        public bool KeepSameSize
        {
            get { return (bool)GetValue(KeepSameSizeProperty); }
            set { SetValue(KeepSameSizeProperty, value); }
        }

        /// <summary>
        /// Registered exactly like WidthPx, with the same default of 1 and the same immediate
        /// two-way updates.
        /// </summary>
        public static readonly DependencyProperty HeightPxProperty = DependencyProperty.Register(
            "HeightPx", typeof(int), typeof(OddSizeEditor),
            new FrameworkPropertyMetadata(1)
            {
                BindsTwoWayByDefault = true,
                DefaultUpdateSourceTrigger = System.Windows.Data.UpdateSourceTrigger.PropertyChanged
            });

        public int HeightPx
        {
            get { return (int)GetValue(HeightPxProperty); }
            set { SetValue(HeightPxProperty, value); }
        }
    }
}
