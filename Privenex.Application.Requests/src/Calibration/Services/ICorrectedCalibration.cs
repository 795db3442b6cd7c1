namespace Privenex.Application.Requests.Calibration.Services;

/// <summary>
/// Result of a rod correction that can be saved with SaveRodCalibration.
/// </summary>
public interface ICorrectedCalibration
{
    /// <summary>
    /// Anzahl der bearbeiteten Kameras
    /// </summary>
    int CameraCount { get; }
}
