namespace MideNia.Common.Wizard
{
    /// <summary>
    /// One page (step) of a wizard.
    /// </summary>
    public interface IWizardStepVm
    {
        /// <summary>
        /// Discards the state of the step.
        /// </summary>
        void Cleanup();
    }
}
