/*
 * Represents one named camera-pixel point as a marker on the overlay canvas: it is always visible,
 * has a zero-size template and no vector point, and maps coordinates through its own
 * DirectDisplayCoordinatesMapper. The point is set at construction and can be replaced later
 * through SetCameraPoint.
 */
using System.ComponentModel;
using GalriNor.Types.Calibration;
using WpfCanvas.Common;
using WpfCanvas.Common.Overlays.Elements.ViewModels;
using WpfCanvas.Overlays.Markers.ViewModels;

namespace MideNia.Calibration.ViewModels.Markers;

public class GridPointViewModel : IPointMarkerViewModel
{
    public IDisplayCoordinatesMapper CoordinatesMapper { get; } = new DirectDisplayCoordinatesMapper();

    private CameraPointPx? cameraPoint;

    public GridPointViewModel(CameraPointPx cameraPoint, string name)
    {
        CameraPoint       = cameraPoint;
        Name              = name;
    }

    public string Name { get; }

    public bool IsVisible => true;

    public int TemplateWidth => 0;

    public int TemplateHeight => 0;

    public CameraPointPx? CameraPoint
    {
        get => cameraPoint;
        private set
        {
            // Equals on the boxed nullable values treats null over null, or the same point again,
            // as no change, so PropertyChanged is raised only when the point really moves.
            if (Equals(cameraPoint, value)) return;

            cameraPoint = value;
            OnPropertyChanged(nameof(CameraPoint));
        }
    }

    public CameraPointPx? VectorPoint => null;

    public void SetCameraPoint(CameraPointPx? cameraPoint)
    {
        CameraPoint = cameraPoint;
    }

    public event PropertyChangedEventHandler? PropertyChanged;

    protected void OnPropertyChanged(string propertyName)
    {
        PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
    }
}
