/*
 * Builds the strategy selection view for the stereo coordinate system, loading the XAML before
 * setting the injected view model as DataContext so bindings resolve against it.
 */
using MideNia.Calibration.ViewModels.Steps;

namespace MideNia.Calibration.Views.Steps
{
   /// <summary>
   /// Interaction logic for StereoCoordinateSystemStrategySelectionStep.xaml
   /// </summary>
   public partial class StereoCoordinateSystemStrategySelectionStep : System.Windows.Controls.UserControl
   {
      public StereoCoordinateSystemStrategySelectionStep(IStereoCoordinateSystemStrategyStepVm viewModel)
      {
         this.InitializeComponent();
         this.DataContext = viewModel;
      }
   }
}
