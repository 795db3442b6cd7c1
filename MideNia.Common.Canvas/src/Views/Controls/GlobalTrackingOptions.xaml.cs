/*
 * Code-behind for a WPF user control that holds four dependency properties. The method computation
 * options and the correspondence finder options have change callbacks that set IsChecked on the
 * XAML-named elements TemporalRdBtn and RdBtn3D. As a result, the checked mode follows which of
 * the two options objects is present. IsExpanded and the mode selector have no callbacks; the
 * control only stores them and exposes them through its getters and setters.
 */
using System.Windows;
using System.Windows.Controls;
using MideNia.Common.Measurement.ViewModels;
using MideNia.Common.Options;

namespace MideNia.Common.Canvas.Views.Controls
{
    /// <summary>
    /// Logique d'interaction pour GlobalTrackingOptions.xaml
    /// </summary>
    public partial class GlobalTrackingOptions : UserControl
    {
        /// <summary>
        /// Defaults to false and has no change callback.
        /// </summary>
        public static readonly DependencyProperty IsExpandedProperty =
            DependencyProperty.Register(
                nameof(IsExpanded),
                typeof(bool),
                typeof(GlobalTrackingOptions),
                new PropertyMetadata(defaultValue: false));
        
        /// <summary>
        /// The metadata supplies only a callback, so the default value is null until something
        /// assigns an options object.
        /// </summary>
        public static readonly DependencyProperty MethodComputationOptionsProperty =
            DependencyProperty.Register(
                nameof(MethodComputationOptions),
                typeof(MethodComputationOptions),
                typeof(GlobalTrackingOptions),
                new PropertyMetadata(OnMethodComputationOptionsChanged));
        
        /// <summary>
        /// The callback reads MethodComputationOptions as well as its own new value, so the result
        /// depends on which property was set first.
        /// </summary>
        public static readonly DependencyProperty CorrespondenceFinderOptionsProperty =
            DependencyProperty.Register(
                nameof(CorrespondenceFinderOptions),
                typeof(CorrespondenceFinderOptions),
                typeof(GlobalTrackingOptions),
                new PropertyMetadata(OnCorrespondenceFinderOptionsChanged));
        
        /// <summary>
        /// This property has no default value and no callback, so setting it changes nothing else
        /// in the control.
        /// </summary>
        public static readonly DependencyProperty CorrespondenceFindingModeSelectorProperty =
            DependencyProperty.Register(
                nameof(CorrespondenceFindingModeSelector),
                typeof(ICorrespondenceFindingModeSelectorViewModel),
                typeof(GlobalTrackingOptions),
                new PropertyMetadata());

        public GlobalTrackingOptions()
        {
            // This call creates TemporalRdBtn and RdBtn3D, so a callback that ran before it would
            // find those fields null.
            InitializeComponent();
        }

        public bool IsExpanded
        {
            get { return (bool)GetValue(IsExpandedProperty); }
            set { SetValue(IsExpandedProperty, value); }
        }

        public MethodComputationOptions MethodComputationOptions
        {
            get { return (MethodComputationOptions)GetValue(MethodComputationOptionsProperty); }
            set { SetValue(MethodComputationOptionsProperty, value); }
        }

        private static void OnMethodComputationOptionsChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var groupChangesByPairViewPanel = (GlobalTrackingOptions) d;
            // A non-null value checks TemporalRdBtn and null unchecks it. For example, assigning
            // an options object gives true, and clearing it gives false.
            groupChangesByPairViewPanel.TemporalRdBtn.IsChecked = e.NewValue != null;
        }

        public CorrespondenceFinderOptions CorrespondenceFinderOptions
        {
            get { return (CorrespondenceFinderOptions)GetValue(CorrespondenceFinderOptionsProperty); }
            set { SetValue(CorrespondenceFinderOptionsProperty, value); }
        }

        private static void OnCorrespondenceFinderOptionsChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var groupChangesByPairViewPanel = (GlobalTrackingOptions)d;
            
            // For example, if finder options are assigned while method options are null, RdBtn3D
            // is checked. If method options also exist, RdBtn3D gets false instead.
            if (e.NewValue is not null)
            {
                groupChangesByPairViewPanel.RdBtn3D.IsChecked = groupChangesByPairViewPanel.MethodComputationOptions == null;
            }
            else
            {
                // When finder options are cleared, TemporalRdBtn is checked only if method options
                // are still set. RdBtn3D is left as it was.
                groupChangesByPairViewPanel.TemporalRdBtn.IsChecked = groupChangesByPairViewPanel.MethodComputationOptions != null;
            }
        }

        public ICorrespondenceFindingModeSelectorViewModel CorrespondenceFindingModeSelector
        {
            get { return (ICorrespondenceFindingModeSelectorViewModel)GetValue(CorrespondenceFindingModeSelectorProperty); }
            set { SetValue(CorrespondenceFindingModeSelectorProperty, value); }
        }
    }
}
