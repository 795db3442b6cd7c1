namespace MideNia.Settings.ViewModels
{
    /// <summary>
    /// The keyboard shortcuts that the general settings view records from key presses.
    /// </summary>
    public interface IKeyboardShortcutsViewModel
    {
        WpfKeyCombination StartMeasurementShortcut { get; set; }

        WpfKeyCombination StopMeasurementShortcut { get; set; }

        WpfKeyCombination DetectMarkersShortcut { get; set; }
    }
}
