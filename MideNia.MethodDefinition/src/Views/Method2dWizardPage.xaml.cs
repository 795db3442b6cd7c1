/*
 * Wires the 2D wizard page view model into the common method wizard page view.
 */
using MideNia.MethodDefinition.ViewModels;

namespace MideNia.MethodDefinition.Views
{
    /// <summary>
    /// Interaction logic for Method2dWizardPage.xaml
    /// </summary>
    public class Method2dWizardPage : MethodWizardPage
    {
        public Method2dWizardPage(IMethod2dWizardPageVm viewModel) : base(viewModel)
        {
        }
    }
}
