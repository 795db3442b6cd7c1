namespace MideNia.Common.Wizard
{
    /// <summary>
    /// The camera synchronization a wizard page needs; None leaves it as it is.
    /// </summary>
    public enum RequiredSynchronizationStatus
    {
        None,
        RequiresDisabled,
        RequiresEnabled
    }
}
