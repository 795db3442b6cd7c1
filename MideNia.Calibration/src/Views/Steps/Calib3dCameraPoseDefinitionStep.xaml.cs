/*
 * Code-behind for a WPF step view: it rejects a null view model, builds the XAML content, and
 * assigns the view model as DataContext only outside the designer.
 */
using System;
using System.ComponentModel;
using System.Windows;
using MideNia.Calibration.ViewModels.Steps;

namespace MideNia.Calibration.Views.Steps
{
    public partial class Calib3dCameraPoseDefinitionStep
    {
        public Calib3dCameraPoseDefinitionStep(ICalib3dCameraPoseDefinitionStepVm viewModel)
        {
            if (viewModel == null)
                throw new ArgumentNullException(nameof(viewModel));

            InitializeComponent();

            if (DesignerProperties.GetIsInDesignMode(this))
                return;

            DataContext = viewModel;
        }
    }
}
