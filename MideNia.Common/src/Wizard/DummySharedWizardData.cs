using Privenex.Infrastructure;
using Nito.AsyncEx;
using Prism.Regions;

namespace MideNia.Common.Wizard;

/// <summary>
/// Wizard data for the <see cref="DummyStepperWizardPage"/>.
/// </summary>
public class DummySharedWizardData : ISharedWizardData
{
    /// <inheritdoc/>
    public bool IsSynchronizationWarningSuppressed { get; set; }

    /// <inheritdoc/>
    public bool IsCancelWizardDialogSuppressed { get; set; }

    /// <inheritdoc/>
    public AsyncLock NavigationSequenceAsyncLock { get; }

    /// <inheritdoc/>
    public NavigationParameters NavigationParameters { get; set; }

    /// <inheritdoc/>
    public void CleanupSteps()
    {
        // do nothing by default
    }
}
