/*
 * Description step view for 2D methods; it loads its XAML and binds the given view model as its
 * data context.
 */
using System.Windows.Controls;
using MideNia.MethodDefinition.ViewModels.Steps;
using MaterialDesignThemes.Wpf;

namespace MideNia.MethodDefinition.Views.Steps
{
    /// <summary>
    /// Interaction logic for Method2dDescriptionStep.xaml
    /// </summary>
    public partial class Method2dDescriptionStep : UserControl
    {
        public Method2dDescriptionStep(IMethod2dDescriptionStepVm vm)
        {
            this.InitializeComponent();
            
            this.DataContext = vm;
        }
    }
}
