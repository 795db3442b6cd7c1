/*
 * Same pattern for translation lines: it follows the TransLineProbeViewModel in the DataContext
 * and checks ValuesRdBtn if the probe button is hidden once loaded, or once the model hides probe
 * modification properties.
 */
using System.Windows.Controls;
using MideNia.Common.Canvas.ViewModels.Probes;

namespace MideNia.Common.Canvas.Views.Probes
{
    public partial class TransLineParametersView : UserControl
    {
        public TransLineParametersView()
        {
            InitializeComponent();

            // Swaps the PropertyChanged subscription from the previous model to the new one; a
            // non-null DataContext of another type makes the cast throw.
            DataContextChanged += (s, e) =>
            {
                if (_vm != null)
                {
                    _vm.PropertyChanged -= VmOnPropertyChanged;
                }

                _vm = (TransLineProbeViewModel)DataContext;

                if (_vm != null)
                {
                    _vm.PropertyChanged += VmOnPropertyChanged;
                }
            };


            Loaded += (s, e) =>
            {
                if (ProbeRdBtn.Visibility != System.Windows.Visibility.Visible)
                {
                    ValuesRdBtn.IsChecked = true;
                }
            };

        }

        private void VmOnPropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            // Reacts to that one property only, and only when it becomes true.
            if (e.PropertyName == nameof(_vm.HideProbeModificationProperties) && _vm.HideProbeModificationProperties)
            {
                ValuesRdBtn.IsChecked = true;
            }
        }

        private TransLineProbeViewModel? _vm;
    }
}
