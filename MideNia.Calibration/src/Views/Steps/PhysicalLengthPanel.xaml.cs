namespace MideNia.Calibration.Views.Steps;

/// <summary>
/// A panel for input and modification of a physical length with all supported units.
/// </summary>
public partial class PhysicalLengthPanel
{

    /// <summary>
    /// Creates an instance of the <see cref="PhysicalLengthPanel"/> class.
    /// </summary>
    public PhysicalLengthPanel()
    {
        // Only loads the XAML; the panel has no code of its own.
        InitializeComponent();
    }
}
