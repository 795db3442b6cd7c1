/*
 * Description step view for 3D methods; it loads its XAML and binds the given view model as its
 * data context.
 */
using System.Windows.Controls;
using MideNia.MethodDefinition.ViewModels.Steps;
using MaterialDesignThemes.Wpf;

namespace MideNia.MethodDefinition.Views.Steps
{
    /// <summary>
    /// Interaction logic for Method3dDescriptionStep.xaml
    /// </summary>
    public partial class Method3dDescriptionStep : UserControl
    {
        public Method3dDescriptionStep(IMethod3dDescriptionStepVm viewModel)
        {
            this.InitializeComponent();
            
            this.DataContext = viewModel;
        }
    }
}
