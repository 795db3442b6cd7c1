using GalriNor.Types.Calibration;

namespace Privenex.Application.Requests.Cameras.Services;

/// <summary>
/// Interface zum Zugriff auf geladene Kameras im Hinblick auf eine
/// laufenden Kalibrierung.
/// </summary>
public interface IOpticalCameraAccessor : IPrimaryCameraAccessor, IPrimaryCameraIndexMapper
{
    /// <summary>
    /// Number of optical cameras
    /// </summary>
    int OpticalCameraCount { get; }

    /// <summary>
    /// Number of thermal cameras
    /// </summary>
    int ThermalCameraCount { get; }

    /// <summary>
    /// Wandelt den Index der geladenen Modeldaten in den Kameraindex im
    /// Display (Kameraliste) um.
    /// </summary>
    int GetDisplayCameraIndex(int mapperCameraIndex);

    /// <summary>
    /// Wandlung der im UI genutzten Kameraindizes in die von IPrimaryCameraAccessor genutzten Indizes.
    /// </summary>
    /// <param name="opticalNotThermal">Flag, ob die Optische Kamera gewählt ist.</param>
    int GetMapperCameraIndex(int displayCameraIndex, bool opticalNotThermal);
}
