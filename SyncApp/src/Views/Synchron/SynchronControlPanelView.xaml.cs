/*
 * Code-behind for the Synchron control panel. On Loaded it hands itself to its view model, and
 * EnqueueMessageIgnoreDuplicates shows a text in the snackbar for three seconds. Duplicate
 * discarding is switched off in the constructor, and non-numeric typed input is blocked.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using SyncApp.ViewModels.Synchron;
using SyncApp.WpfUtils;

namespace SyncApp.Views.Synchron;

public partial class SynchronControlPanelView : UserControl, ISynchronControlPanelView
{
	private const double MessageDuration = 3.0;

	public SynchronControlPanelView()
	{
		InitializeComponent();

		Loaded += OnLoaded;

		// Checked after InitializeComponent, which builds the snackbar from XAML.
		if (Snackbar.MessageQueue == null)
			throw new InvalidOperationException("Logic error - message queue cannot be null.");

		Snackbar.MessageQueue.DiscardDuplicates = false;
	}

	private void OnLoaded(object sender, RoutedEventArgs e)
	{
		// The cast throws if the DataContext is anything other than a
		// SynchronControlPanelViewModel when the view loads.
		var viewModel = (SynchronControlPanelViewModel) DataContext;
		viewModel.SetSynchronControlPanelView(this);
	}

	public void EnqueueMessageIgnoreDuplicates(string notificationMessage)
	{
		if (Snackbar.MessageQueue == null)
			throw new InvalidOperationException("Logic error - message queue cannot be null.");

		Snackbar.MessageQueue.Enqueue(
			notificationMessage,
			null,
			null,
			null,
			false,
			true,
			TimeSpan.FromSeconds(MessageDuration));
	}

    private void OnPreviewTextInput(object sender, TextCompositionEventArgs e)
    {
	    // Marking the input handled drops it, so text failing IsNumber never reaches the box.
	    e.Handled = !NumericValidator.IsNumber(e.Text);
    }
}
