namespace Privenex.Application.Requests.Devices.Dtos;

/// <summary>
/// Serial text input settings; the connection defaults to a new ComPortDto, so it is never null
/// after construction.
/// </summary>
public class DigitalInputConfigurationDto : InputDeviceConfigurationDto
{
    public DigitalInputConfigurationDto()
    {
        ConnectionOptions = new ComPortDto();
    }

    public string ValueDelimiter { get; set; }

    public string UndefinedValue { get; set; }

    public bool DecimalPoint { get; set; }

    public int NumberLength { get; set; }

    public bool IgnoreWhiteSpaceMessages { get; set; }

    /// <summary>
    /// Typed as the interface so a TCP option set can replace the serial port.
    /// </summary>
    public IConnectionOptionsDto ConnectionOptions { get; set; }

    /// <summary>
    /// Gets or sets the number of values expected per telegram.
    /// </summary>
    public int ValueCount { get; set; }

    /// <summary>
    /// Gets or sets an expected prefix at the beginning of each received telegram.
    /// </summary>
    public string MessagePrefix { get; set; }
}
