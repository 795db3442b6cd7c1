/*
 * Shows the stereo coordinate system step, loading its XAML and then making the supplied view
 * model the DataContext for its bindings.
 */
using System.Windows.Controls;
using MideNia.Calibration.ViewModels.Steps;

namespace MideNia.Calibration.Views.Steps
{
   public partial class StereoCoordinateSystemStep : System.Windows.Controls.UserControl
   {
      public StereoCoordinateSystemStep(IStereoCoordinateSystemStepVm viewModel)
      {
         this.InitializeComponent();

         this.DataContext = viewModel;
      }
   }
}
