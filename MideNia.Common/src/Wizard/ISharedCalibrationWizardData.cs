namespace MideNia.Common.Wizard
{
    public interface ISharedCalibrationWizardData : ISharedWizardData
    {
        /// <summary>
        /// True when the wizard modifies an existing calibration rather than creating one.
        /// </summary>
        bool IsModificationOfExisting { get; }
    }
}
