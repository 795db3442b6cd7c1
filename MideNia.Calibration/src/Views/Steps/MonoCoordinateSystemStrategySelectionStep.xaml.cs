/*
 * Strategy selection view that only loads its XAML content and binds it to the view model passed
 * to its constructor.
 */
using System.Windows;
using System.Windows.Controls;
using MideNia.Calibration.ViewModels.Steps;

namespace MideNia.Calibration.Views.Steps
{
    public partial class MonoCoordinateSystemStrategySelectionStep : UserControl
    {
        public MonoCoordinateSystemStrategySelectionStep(IMonoCoordinateSystemStrategySelectionStepVm viewModel)
        {
            InitializeComponent();
            DataContext = viewModel;
        }
    }
}
