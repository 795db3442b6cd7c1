/*
 * Shows the stereo pose step: the constructor loads the XAML and then makes the supplied view
 * model the DataContext for its bindings.
 */
using System.Windows.Controls;
using MideNia.Calibration.ViewModels.Steps;

namespace MideNia.Calibration.Views.Steps
{
   /// <summary>
   /// Interaction logic for StereoPoseStep.xaml
   /// </summary>
   public partial class StereoPoseStep : System.Windows.Controls.UserControl
   {
      public StereoPoseStep(IStereoPoseStepVm viewModel)
      {
         this.InitializeComponent();
         this.DataContext = viewModel;
      }
   }
}
