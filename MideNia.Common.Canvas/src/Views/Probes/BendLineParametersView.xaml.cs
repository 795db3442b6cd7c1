/*
 * Forces the values radio button to be selected whenever the probe option is unavailable.
 * DataContextChanged moves the PropertyChanged subscription from the previous
 * BendLineProbeViewModel to the new one, and both the Loaded check and the property handler then
 * select ValuesRdBtn.
 */
using System.ComponentModel;
using System.Windows;
using MideNia.Common.Canvas.ViewModels.Probes;

namespace MideNia.Common.Canvas.Views.Probes
{
    /// <summary>
    /// Interaction logic for BendLineParametersView.xaml
    /// </summary>
    public partial class BendLineParametersView
    {
        private BendLineProbeViewModel _vm;
        public BendLineParametersView()
        {
            this.InitializeComponent();

            this.DataContextChanged += (s, e) =>
            {
                if (this._vm != null)
                {
                    this._vm.PropertyChanged -= this.VmOnPropertyChanged;
                }

                // DataContext must be null or a BendLineProbeViewModel; any other object makes
                // this cast throw.
                this._vm = (BendLineProbeViewModel)this.DataContext;

                if (this._vm != null)
                {
                    this._vm.PropertyChanged += this.VmOnPropertyChanged;
                }
            };

            Loaded += (s, e) =>
            {
                if (ProbeRdBtn.Visibility != Visibility.Visible)
                {
                    ValuesRdBtn.IsChecked = true;
                }
            };
        }

        private void VmOnPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // Only a change to true acts; turning the flag back off leaves the selection as it is.
            if (e.PropertyName == nameof(BendLineProbeViewModel.HideProbeModificationProperties) && this._vm.HideProbeModificationProperties)
            {
                ValuesRdBtn.IsChecked = true;
            }
        }
    }
}
