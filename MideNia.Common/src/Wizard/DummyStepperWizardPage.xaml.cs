/*
 * Code-behind for a placeholder step page that is its own DataContext; its static PageInfo takes
 * the class name, through nameof, as the step's view name.
 */
using System.Windows.Controls;

namespace MideNia.Common.Wizard
{
    /// <summary>
    /// Interaction logic for DummyStepperWizardPage.xaml
    /// </summary>
    public partial class DummyStepperWizardPage : UserControl
    {
        public DummyStepperWizardPage()
        {
            InitializeComponent();
            DataContext = this;
        }
        
        public static readonly WizardStepInfo PageInfo = new WizardStepInfo("Dummy Wizard Page", nameof(DummyStepperWizardPage));
    }
}
