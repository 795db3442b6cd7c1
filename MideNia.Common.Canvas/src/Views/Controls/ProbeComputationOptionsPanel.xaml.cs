/*
 * Code-behind for a WPF user control that registers five dependency properties with no change
 * callbacks. Setting any of them only stores the value. The control runs no logic on those values,
 * so their effect depends entirely on what reads them.
 */
using System.Windows;
using System.Windows.Controls;
using MideNia.Common.Canvas.ViewModels.Probes.Common;

namespace MideNia.Common.Canvas.Views.Controls
{
    /// <summary>
    /// Logique d'interaction pour ProbeComputationOptionsPanel.xaml
    /// </summary>
    public partial class ProbeComputationOptionsPanel : UserControl
    {
        /// <summary>
        /// Defaults to false.
        /// </summary>
        public static readonly DependencyProperty IsExpandedProperty =
            DependencyProperty.Register(
                nameof(IsExpanded),
                typeof(bool),
                typeof(ProbeComputationOptionsPanel),
                new PropertyMetadata(defaultValue: false));
        /// <summary>
        /// Defaults to false, like ShowDeformedInfo below.
        /// </summary>
        public static readonly DependencyProperty ShowStereoInfoProperty =
            DependencyProperty.Register(
                nameof(ShowStereoInfo),
                typeof(bool),
                typeof(ProbeComputationOptionsPanel),
                new PropertyMetadata(defaultValue: false));
        public static readonly DependencyProperty ShowDeformedInfoProperty =
            DependencyProperty.Register(
                nameof(ShowDeformedInfo),
                typeof(bool),
                typeof(ProbeComputationOptionsPanel),
                new PropertyMetadata(defaultValue: false));
        /// <summary>
        /// Typed as IProbeViewModel and defaults to null. Unlike the panel with the same property,
        /// no callback copies anything into the view model here.
        /// </summary>
        public static readonly DependencyProperty SelectedMarkerViewModelProperty =
            DependencyProperty.Register(
                nameof(SelectedMarkerViewModel),
                typeof(IProbeViewModel),
                typeof(ProbeComputationOptionsPanel),
                new PropertyMetadata());
        /// <summary>
        /// The empty metadata sets no default, so WPF uses the type's default, which is false for
        /// bool. That makes it match the other flags.
        /// </summary>
        public static readonly DependencyProperty HasTransversalOptionsProperty =
            DependencyProperty.Register(
                nameof(HasTransversalOptions),
                typeof(bool),
                typeof(ProbeComputationOptionsPanel),
                new PropertyMetadata()); 
        
        public ProbeComputationOptionsPanel()
        {
            // This call loads the control's XAML-defined content. It must run before any code
            // touches named elements.
            InitializeComponent();
        }

        public bool IsExpanded
        {
            get { return (bool)GetValue(IsExpandedProperty); }
            set { SetValue(IsExpandedProperty, value); }
        }

        public bool ShowStereoInfo
        {
            get { return (bool)GetValue(ShowStereoInfoProperty); }
            set { SetValue(ShowStereoInfoProperty, value); }
        }
        
        public bool ShowDeformedInfo
        {
            get { return (bool)GetValue(ShowDeformedInfoProperty); }
            set { SetValue(ShowDeformedInfoProperty, value); }
        }
        
        public IProbeViewModel SelectedMarkerViewModel
        {
            get { return (IProbeViewModel)GetValue(SelectedMarkerViewModelProperty); }
            set { SetValue(SelectedMarkerViewModelProperty, value); }
        }

        public bool HasTransversalOptions
        {
            get { return (bool)GetValue(HasTransversalOptionsProperty); }
            set { SetValue(HasTransversalOptionsProperty, value); }
        }
    }
}
