/*
 * Records three keyboard shortcuts by letting the user press a key combination inside a text box.
 * Each KeyDown handler turns the key event into a WpfKeyCombination, stores it on the view model
 * found in the DataContext, and then clears the box. Lone modifier keys, Tab and Return store
 * nothing, and Escape stores the empty combination. The clear buttons reset a shortcut and the
 * text of its box.
 */
using System.Windows.Controls;
using System.Windows.Input;
using MideNia.Settings.ViewModels;
using Key = System.Windows.Input.Key;

namespace MideNia.Settings.Views
{
	/// <summary>
	/// Interaction logic for GeneralSettings.xaml
	/// </summary>
	public partial class GeneralSettings : UserControl
	{
		public GeneralSettings()
		{
            InitializeComponent();
        }

        /// <summary>
        /// The DataContext is cast again on every access, so it must implement
        /// IKeyboardShortcutsViewModel.
        /// </summary>
        private IKeyboardShortcutsViewModel ViewModel
        {
            get { return (IKeyboardShortcutsViewModel) DataContext; }
        }

        /// <summary>
        /// The box is cleared whether or not a combination was stored.
        /// </summary>
        private void StartTestTextBox_KeyDown(object sender, KeyEventArgs e)
        {
            WpfKeyCombination? combination = TryGetKeyCombination(e);
            if (combination.HasValue)
            {
                ViewModel.StartMeasurementShortcut = combination.Value;
            }
            
            ((TextBox) sender).Clear();
        }
        
        private void StopTestTextBox_KeyDown(object sender, KeyEventArgs e)
        {
            WpfKeyCombination? combination = TryGetKeyCombination(e);
            if (combination.HasValue)
            {
                ViewModel.StopMeasurementShortcut = combination.Value;
            }
            
            ((TextBox) sender).Clear();
        }

        private void DetectMarkersTextBox_KeyDown(object sender, KeyEventArgs e)
        {
            WpfKeyCombination? combination = TryGetKeyCombination(e);
            if (combination.HasValue)
            {
                ViewModel.DetectMarkersShortcut = combination.Value;
            }
            
            ((TextBox) sender).Clear();
        }

        /// <summary>
        /// When Alt is held, WPF reports Key.System and puts the real key in SystemKey. For
        /// example, Ctrl+Alt+S gives key S with Control and Alt as modifiers. Pressing Ctrl alone
        /// gives LeftCtrl, which returns null and leaves the shortcut as it was.
        /// </summary>
        private static WpfKeyCombination? TryGetKeyCombination(KeyEventArgs e)
        {
            Key key = (e.Key == Key.System) ? e.SystemKey : e.Key;
            if (IsModifier(key)) return null;
            
            // Tab and Return are never stored as shortcuts.
            if (IsConfirmation(key)) return null;

            // Escape returns None rather than null, so it overwrites and clears the stored
            // shortcut.
            if (IsCancellation(key)) return WpfKeyCombination.None;
            
            return new WpfKeyCombination(key, e.KeyboardDevice.Modifiers);
        }

        private static bool IsConfirmation(Key key)
        {
            if (key == Key.Tab) return true;
            return key == Key.Return;
        }

        private static bool IsCancellation(Key key)
        {
            return key == Key.Escape;
        }

        /// <summary>
        /// The Windows keys also count as modifiers, so they cannot become a shortcut's main key.
        /// </summary>
        private static bool IsModifier(Key key)
        {
            return key == Key.LeftShift || 
                   key == Key.RightShift || 
                   key == Key.LeftAlt || 
                   key == Key.RightAlt || 
                   key == Key.LeftCtrl || 
                   key == Key.RightCtrl || 
                   key == Key.LWin || 
                   key == Key.RWin;
        }

        /// <summary>
        /// Resets the shortcut to None and also empties the box, because the view model change is
        /// made directly here.
        /// </summary>
        private void OnClickClearStartMeasurementShortcut(object sender, System.Windows.RoutedEventArgs e)
        {
            ViewModel.StartMeasurementShortcut = WpfKeyCombination.None;
            StartTestTxtBox.Text = string.Empty;
        }
        
        private void OnClickClearStopMeasurementShortcut(object sender, System.Windows.RoutedEventArgs e)
        {
            ViewModel.StopMeasurementShortcut = WpfKeyCombination.None;
            StopTestTxtBox.Text = string.Empty;
        }

        private void OnClickClearDetectMarkersShortcut(object sender, System.Windows.RoutedEventArgs e)
        {
            ViewModel.DetectMarkersShortcut = WpfKeyCombination.None;
            DetectMarkersTxtBox.Text = string.Empty;
        }
	}
}
