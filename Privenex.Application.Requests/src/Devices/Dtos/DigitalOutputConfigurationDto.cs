namespace Privenex.Application.Requests.Devices.Dtos;

/// <summary>
/// Serial text output settings, including optional incremental output and a telegram prefix; the
/// connection defaults to a COM port.
/// </summary>
public class DigitalOutputConfigurationDto : OutputDeviceConfigurationDto
{
    public DigitalOutputConfigurationDto()
    {
        ConnectionOptions = new ComPortDto();
    }

    public string ValueDelimiter { get; set; }

    public string UndefinedValue { get; set; }

    public bool DecimalPoint { get; set; }

    public int NumberLength { get; set; }

    public bool IgnoreWhiteSpaceMessages { get; set; }

    public IConnectionOptionsDto ConnectionOptions { get; set; }

    /// <summary>
    /// Gets or sets whether incremental output is enabled.
    /// </summary>
    public bool IsIncrementalEnabled { get; set; }

    /// <summary>
    /// Gets or sets the increment size.
    /// </summary>
    public double IncrementSize { get; set; }

    /// <summary>
    /// Gets or sets the number of values sent per telegram.
    /// </summary>
    public int ValueCount { get; set; }

    /// <summary>
    /// Gets or sets an optional prefix prepended to every transmitted telegram.
    /// </summary>
    public string MessagePrefix { get; set; }
}
