namespace Privenex.Application.Requests.Cameras.Services;

/// <summary>
/// Creates camera accessors for a stored 2D calibration.
/// </summary>
public interface IOpticalCameraAccessorFactory
{
    /// <summary>
    /// Erstellt einen neuen Accessor auf die Kameras der vorhandenen Kalibrierung.
    /// <br/>(Separate Instanz, bereits geladene Kameras werden nicht verwendet).
    /// </summary>
    IOpticalCameraAccessor Create(string calibration2dId);
}
