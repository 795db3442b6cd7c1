/*
 * Exposes the selected GridPosition as a dependency property that binds two-way by default, and
 * mirrors it onto four toggle buttons. Checking a button sets the property, and the change
 * callback then sets IsChecked on every button so that only the button matching the new value is
 * checked. While the control is loaded it listens on the UI thread for airspace notifications and
 * closes its three info dialog hosts when a modal dialog is reported open. Unloading removes the
 * subscription and closes the hosts.
 */
using System.CodeDom.Compiler;
using System.Windows.Markup;
using System.Windows;
using System.Windows.Controls;
using Privenex.Infrastructure;
using Privenex.Infrastructure.Notifications;
using MideNia.Common.Options;
using MaterialDesignThemes.Wpf;

namespace MideNia.Calibration.Views.Steps;

/// <summary>
/// Provides an UI for selecting the <see cref="GridPosition"/>.
/// </summary>
public partial class GridPositionSelector
{
    /// <summary>
    /// Identifies the <see cref="GridPosition"/> dependency property.
    /// </summary>
    [DesignerSerializationOptions(DesignerSerializationOptions.SerializeAsAttribute)]
    public static readonly DependencyProperty GridPositionProperty =
        DependencyProperty.Register(nameof(GridPosition), typeof(GridPosition), typeof(GridPositionSelector),
            new FrameworkPropertyMetadata(GridPosition.NoGrid, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault,
                OnGridPositionChanged));

    /// <summary>
    /// Creates an instance of the <see cref="GridPositionSelector"/> class.
    /// </summary>
    public GridPositionSelector()
    {
        InitializeComponent();
        // The subscription is tied to Loaded and Unloaded so it lasts only while the control is in
        // the visual tree, and it is restored if the control is loaded again.
        Loaded += (_, _) =>
        {
            EventNotifier.SubscribeUi<PossibleAirspaceProblemNotification>(OnPossibleAirspaceProblemNotification);
        };
        Unloaded += (_, _) =>
        {
            EventNotifier.Unsubscribe<PossibleAirspaceProblemNotification>(OnPossibleAirspaceProblemNotification);
            CloseAllInfoDialogs();
        };
    }

    /// <summary>
    /// Gets or sets the selected <see cref="GridPosition"/>.
    /// </summary>
    [DesignerSerializationOptions(DesignerSerializationOptions.SerializeAsAttribute)]
    public GridPosition GridPosition
    {
        get => (GridPosition)GetValue(GridPositionProperty);
        set => SetValue(GridPositionProperty, value);
    }

    private static void OnGridPositionChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
    {
        ((GridPositionSelector)d).OnGridPositionChanged(e);
    }

    private void OnGridPositionChanged(DependencyPropertyChangedEventArgs e)
    {
        GridPosition newValue = (GridPosition)e.NewValue;
        
        // The named buttons are null until InitializeComponent has assigned them, so a value that
        // arrives earlier only updates the property.
        if (GridOnSampleBtn != null)
        {
            // Setting IsChecked to true raises that button's Checked handler, which assigns the
            // same value back; because the value has not changed, this callback does not run
            // again.
            GridOnSampleBtn.IsChecked = newValue == GridPosition.GridOnSample;
        }
        
        if (GridInClampsBtn != null)
        {
            GridInClampsBtn.IsChecked = newValue == GridPosition.GridInClamps;
        }
        
        if (GridOnReferencePlaneBtn != null)
        {
            GridOnReferencePlaneBtn.IsChecked = newValue == GridPosition.GridOnReferencePlane;
        }
        
        if (ManualBtn != null)
        {
            // NoGrid is shown as the manual option, so the default value of NoGrid leaves
            // ManualBtn checked.
            ManualBtn.IsChecked = newValue == GridPosition.NoGrid;
        }
    }

    private void GridOnSampleBtn_OnChecked(object sender, RoutedEventArgs e)
    {
        GridPosition = GridPosition.GridOnSample;
    }
    
    private void GridInClampsBtn_OnChecked(object sender, RoutedEventArgs e)
    {
        GridPosition = GridPosition.GridInClamps;
    }
    
    private void GridOnReferencePlaneBtn_OnChecked(object sender, RoutedEventArgs e)
    {
        GridPosition = GridPosition.GridOnReferencePlane;
    }
    
    private void ManualBtn_OnChecked(object sender, RoutedEventArgs e)
    {
        GridPosition = GridPosition.NoGrid;
    }
    
    private void OnPossibleAirspaceProblemNotification(PossibleAirspaceProblemNotification notification)
    {
        // Dialogs stay open when the notification reports no modal dialog.
        if (notification.AnyModalDialogOpen)
        {
            CloseAllInfoDialogs();
        }
    }

    public void CloseAllInfoDialogs()
    {
        GridOnSampleDialogHost.IsOpen = false;
        GridInClampsDialogHost.IsOpen = false;
        GridOnReferencePlaneDialogHost.IsOpen = false;
    }
}
