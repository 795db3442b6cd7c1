/*
 * Keeps a pulse icon badge on the camera control in step with the bound view model's
 * IsShutterIndependent flag, showing it when true and clearing it when false. On each data context
 * change, the property-change subscription moves from the old model to the new one, and the
 * handler is called directly for that property.
 */
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using MideNia.Common.Camera.ViewModels;
using MaterialDesignThemes.Wpf;

namespace MideNia.Common.Camera.Views
{
    public partial class CameraControl : UserControl
    {
        #region Private Members

        private ICameraControlViewModel _vm;

        #endregion

        #region Construction
        
        public CameraControl()
        {
            InitializeComponent();

            DataContextChanged += (s, e) =>
            {
                // Unsubscribing the previous model first stops an old model from still updating
                // this control's badge after rebinding.
                if (_vm != null)
                    _vm.PropertyChanged -= VmOnPropertyChanged;

                _vm = DataContext as ICameraControlViewModel;

                if (_vm != null)
                {
                    _vm.PropertyChanged += VmOnPropertyChanged;
                    VmOnPropertyChanged(_vm, new PropertyChangedEventArgs(nameof(_vm.IsShutterIndependent)));
                }
            };
        }

        private void VmOnPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // The badge changes on a property change and when the model is first bound.
            if (e.PropertyName == nameof(_vm.IsShutterIndependent))
                Badged.Badge = _vm.IsShutterIndependent ? new PackIcon { Kind = PackIconKind.Pulse } : null;
        }

        #endregion
    }
}
