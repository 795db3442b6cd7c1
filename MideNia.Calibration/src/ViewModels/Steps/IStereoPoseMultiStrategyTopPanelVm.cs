/*
 * Top panel state for multi strategy stereo pose detection: progress and error flags, detection
 * error text, image decimation, length unit, an editable grid unit distance and a maximum
 * reprojection error in pixels with a hint.
 */
using MideNia.Common.DataTypes;

namespace MideNia.Calibration.ViewModels.Steps;

public interface IStereoPoseMultiStrategyTopPanelVm : IStereoPoseStrategySmallTopPanelVm
{
    bool IsDetectionInProgress { get; }

    bool IsGridDetectedWithTooHighReprojectionError { get; }

    bool HasDetectionErrorMessage { get; }

    string? DetectionErrorMessage { get; }

    ImageDecimationType DecimationType { get; set; }

    string? LengthUnitName { get; }

    double GridUnitDistance { get; set; }

    decimal MaxReprojectionErrorPx { get; set; }

    string? ReprojectionErrorHint { get; }
}
