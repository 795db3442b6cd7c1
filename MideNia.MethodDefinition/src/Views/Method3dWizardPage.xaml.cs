/*
 * Wires the 3D wizard page view model into the common method wizard page view.
 */
using MideNia.MethodDefinition.ViewModels;

namespace MideNia.MethodDefinition.Views
{
    /// <summary>
    /// Interaction logic for Method3dWizardPage.xaml
    /// </summary>
    public class Method3dWizardPage : MethodWizardPage
    {
        public Method3dWizardPage(IMethod3dWizardPageVm viewModel) : base(viewModel)
        {
        }
    }
}
