/*
 * Code-behind for a WPF user control with five dependency properties and one key handler.
 * HideProbeProperties and SelectedMarkerViewModel share a change callback that copies the hide
 * flag into the selected view model. Because of this, whichever of the two is set last, the view
 * model ends up holding the panel's current flag. The key handler commits a TextBox's bound text
 * when Return is pressed. The PropertyChanged library attribute adds an INotifyPropertyChanged
 * implementation to the class.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using MideNia.Common.Canvas.ViewModels.Probes.Common;
using PropertyChanged;
using Utils.Logger;

namespace MideNia.Common.Canvas.Views.Controls
{
    /// <summary>
    /// Logique d'interaction pour ProbeOptionsPanel.xaml
    /// </summary>
    [AddINotifyPropertyChangedInterface]
    public partial class ProbeOptionsPanel : UserControl
    {
        //// PROPERTIES

        #region DependencyProperties

        public static readonly DependencyProperty IsExpandedProperty =
            DependencyProperty.Register(
                nameof(IsExpanded),
                typeof(bool),
                typeof(ProbeOptionsPanel),
                new PropertyMetadata(defaultValue: false));
        
        /// <summary>
        /// Defaults to false and has no callback.
        /// </summary>
        public static readonly DependencyProperty ShowStereoInfoProperty =
            DependencyProperty.Register(
                nameof(ShowStereoInfo),
                typeof(bool),
                typeof(ProbeOptionsPanel),
                new PropertyMetadata(defaultValue: false));
        
        /// <summary>
        /// Defaults to false and has no callback.
        /// </summary>
        public static readonly DependencyProperty ShowDeformedInfoProperty =
            DependencyProperty.Register(
                nameof(ShowDeformedInfo),
                typeof(bool),
                typeof(ProbeOptionsPanel),
                new PropertyMetadata(defaultValue: false));
        
        /// <summary>
        /// BindsTwoWayByDefault means a binding that names no Mode still writes changes from the
        /// panel back to its source.
        /// </summary>
        public static readonly DependencyProperty HideProbePropertiesProperty =
            DependencyProperty.Register(
                nameof(HideProbeProperties),
                typeof(bool),
                typeof(ProbeOptionsPanel),
                new FrameworkPropertyMetadata(
                    defaultValue: false,
                    flags: FrameworkPropertyMetadataOptions.BindsTwoWayByDefault,
                    propertyChangedCallback: OnHideProbePropertiesOrSelectedMarkerViewModelChanged));
        
        /// <summary>
        /// This uses the same callback as HideProbeProperties, so a newly assigned view model
        /// immediately receives the current hide flag.
        /// </summary>
        public static readonly DependencyProperty SelectedMarkerViewModelProperty =
            DependencyProperty.Register(
                nameof(SelectedMarkerViewModel),
                typeof(IProbeViewModel),
                typeof(ProbeOptionsPanel),
                new PropertyMetadata(OnHideProbePropertiesOrSelectedMarkerViewModelChanged));

        #endregion DependencyProperties

        public ProbeOptionsPanel()
        {
            // Loads the XAML content, including the TextBox elements whose key events reach
            // TextBox_OnKeyDown.
            InitializeComponent();
        }
        
        #region PublicMembers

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
        
        public bool HideProbeProperties
        {
            get { return (bool)GetValue(HideProbePropertiesProperty); }
            set { SetValue(HideProbePropertiesProperty, value); }
        }
        
        public IProbeViewModel SelectedMarkerViewModel
        {
            get { return (IProbeViewModel)GetValue(SelectedMarkerViewModelProperty); }
            set { SetValue(SelectedMarkerViewModelProperty, value); }
        }

        #endregion PublicMembers
        
        //// METHODS

        #region StaticMethods

        private static void OnHideProbePropertiesOrSelectedMarkerViewModelChanged(
            DependencyObject d,
            DependencyPropertyChangedEventArgs e)
        {
            // The property pattern checks the type and tests for a non-null view model in one
            // step. While no view model is set, the flag stays only on the panel and is copied
            // later when one arrives.
            if (d is ProbeOptionsPanel { SelectedMarkerViewModel: not null } viewPanel)
            {
                // Values are read from the panel rather than from e.NewValue, because the callback
                // serves two properties of different types. For example, with HideProbeProperties
                // true, assigning view model A sets A.HideProbeModificationProperties to true.
                viewPanel.SelectedMarkerViewModel.HideProbeModificationProperties = viewPanel.HideProbeProperties;
            }
        }

        #endregion StaticMethods

        #region PrivateMethods

        private void TextBox_OnKeyDown(object sender, KeyEventArgs e)
        {
            // Every key except Return leaves the binding to its normal update trigger.
            if (e.Key != Key.Return)
                return;

            // The sender is cast directly, so this handler expects to be attached only to a
            // TextBox. GetBindingExpression returns null when Text has no binding.
            var be = ((TextBox)sender).GetBindingExpression(TextBox.TextProperty);

            // Pushes the current text into the bound source right away. The null-conditional call
            // skips this when there is no binding.
            be?.UpdateSource();
        }

        #endregion PrivateMethods
    }
}
