using Nito.AsyncEx;
using Prism.Regions;

namespace MideNia.Common.Wizard;

/// <summary>
/// Data that all pages of one wizard share.
/// </summary>
public interface ISharedWizardData
{
    /// <summary>
    /// Set once the synchronization warning was shown, so later pages don't show it again.
    /// </summary>
    bool IsSynchronizationWarningSuppressed { get; set; }

    bool IsCancelWizardDialogSuppressed { get; set; }

    /// <summary>
    /// Keeps the activation of one page and the deactivation of another from interleaving.
    /// </summary>
    AsyncLock NavigationSequenceAsyncLock { get; }

    NavigationParameters NavigationParameters { get; set; }

    /// <summary>
    /// Cleans up the state of every page.
    /// </summary>
    void CleanupSteps();
}
