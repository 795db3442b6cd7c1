/*
 * Holds camera-pixel image points and a list of primary flags for the point-cloud overlay; both
 * references are stored as given, and passing null for either throws ArgumentNullException.
 */
using System;
using System.Collections.Generic;
using GalriNor.Types.Calibration;
using WpfCanvas.Overlays.Markers.ViewModels;

namespace MideNia.Calibration.ViewModels.Markers;

public class PointCloudViewModel : IPointCloudViewModel
{
    public PointCloudViewModel(IReadOnlyList<CameraPointPx> imagePointsPx, IReadOnlyList<bool> primaryFlags)
    {
        ImagePointsPx = imagePointsPx ?? throw new ArgumentNullException(nameof(imagePointsPx));
        PrimaryFlags  = primaryFlags  ?? throw new ArgumentNullException(nameof(primaryFlags));
    }

    public IReadOnlyList<CameraPointPx> ImagePointsPx { get; }
    public IReadOnlyList<bool>          PrimaryFlags  { get; }
}
