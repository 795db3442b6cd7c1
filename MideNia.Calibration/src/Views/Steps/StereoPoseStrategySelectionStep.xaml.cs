/*
 * Shows the stereo pose strategy step, bound to the view model it is given, and manages two info
 * dialog hosts. The hosts are closed on unload, when a notification reports that a modal dialog is
 * open, and when the single-position option is checked. The notification subscription lasts from
 * Loaded until Unloaded, and callbacks run on the UI thread.
 */
using System.CodeDom.Compiler;
using System.Windows;
using Privenex.Infrastructure;
using Privenex.Infrastructure.Notifications;

namespace MideNia.Calibration.Views.Steps;

/// <summary>
/// Provides an UI for the <see cref="StereoPoseStrategySelectionStep"/> step.
/// </summary>
public partial class StereoPoseStrategySelectionStep
{
    /// <summary>
    /// Creates an instance of the <see cref="StereoPoseStrategySelectionStep"/> class.
    /// </summary>
    /// <param name="viewModel">The view model of the view.</param>
    public StereoPoseStrategySelectionStep(ViewModels.Steps.IStereoPoseStrategySelectionStepVm viewModel)
    {
        InitializeComponent();
        DataContext = viewModel;
        
        Loaded += (_, _) =>
        {
            EventNotifier.SubscribeUi<PossibleAirspaceProblemNotification>(OnPossibleAirspaceProblemNotification);
        };
        
        Unloaded += (_, _) =>
        {
            EventNotifier.Unsubscribe<PossibleAirspaceProblemNotification>(OnPossibleAirspaceProblemNotification);
            // Closing on unload prevents info popups from staying open after the step leaves the
            // visual tree.
            CloseAllInfoDialogs();
        };
    }
    
    private void OnPossibleAirspaceProblemNotification(PossibleAirspaceProblemNotification notification)
    {
        if (notification.AnyModalDialogOpen)
        {
            CloseAllInfoDialogs();
        }
    }

    private void CloseAllInfoDialogs()
    {
        SinglePositionDialogHost.IsOpen = false;
        MultiplePositionsDialogHost.IsOpen = false;
    }

    private void SinglePositionButton_OnChecked(object sender, RoutedEventArgs e)
    {
        // Checking the single-position option closes both hosts, including the multiple-positions
        // dialog.
        CloseAllInfoDialogs();
    }
}
