namespace Privenex.Infrastructure
{
    /// <summary>
    /// What the taskbar progress shows. The dialog service publishes the second name of each pair.
    /// </summary>
    public enum ProgressReportingState
    {
        None,
        NotReportingProgress = None,
        IndeterminateProgress,
        ShowingProgressDialog = IndeterminateProgress,
        DeterminateProgress,
        ReportingProgress = DeterminateProgress,
    }
}
