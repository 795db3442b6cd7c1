/*
 * Minimal view for the method calibration definition step; its constructor only loads the
 * component and binds it to the given view model.
 */
using System.Windows.Controls;
using MideNia.PostProcess.ViewModels.Steps;

namespace MideNia.PostProcess.Views.Steps
{
    /// <summary>
    /// Interaction logic for OfflineMethodCalibDefinitionStep.xaml
    /// </summary>
    public partial class OfflineMethodCalibDefinitionStep : UserControl
    {
        public OfflineMethodCalibDefinitionStep(IOfflineMethodCalibDefinitionStepVmLegacy vm)
        {
            InitializeComponent();

            DataContext = vm;
        }
    }
}
