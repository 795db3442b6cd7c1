using System;
using Privenex.Application.Requests.Calibration.Dtos;

namespace MideNia.Calibration.ViewModels.Steps;

/// <summary>
/// Holds detection results for calibration with respect to pair of cameras used. 
/// </summary>
public class DetectionResultVm
{
    public DetectionResultVm(string cameraPairName, DetectedGridDto firstDetectedGrid,
        DetectedGridDto secondDetectedGrid)
    {
        CameraPairName = cameraPairName;
        // Both grids are required because ReprojectionError reads the first one; the pair name is
        // not checked and may be null.
        FirstDetectedGrid = firstDetectedGrid ?? throw new ArgumentNullException(nameof(firstDetectedGrid));
        SecondDetectedGrid = secondDetectedGrid ?? throw new ArgumentNullException(nameof(secondDetectedGrid));
    }

    /// <summary>
    /// Name of cameras from which the detection was used.
    /// </summary>
    public string CameraPairName { get; }

    /// <summary>
    /// Info about detected grid from the first camera in the pair.
    /// </summary>
    public DetectedGridDto FirstDetectedGrid { get; }

    /// <summary>
    /// Info about detected grid from the second camera in the pair.
    /// </summary>
    public DetectedGridDto SecondDetectedGrid { get; }
    
    /// <summary>
    /// Reprojection error of nominal grid reprojection on actual grid that was detected.
    /// </summary>
    public double ReprojectionError => FirstDetectedGrid.AvgReprojectionError;
}
