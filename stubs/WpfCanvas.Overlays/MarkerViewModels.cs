// Stand-in for WpfCanvas, which no registry here serves: the view models that the overlays draw as markers, written by the program.
namespace WpfCanvas.Overlays.Markers.ViewModels
{
    public interface IPointMarkerViewModel { }
    public interface ILineMarkerViewModel { }
    public interface IPolygonMarkerViewModel { }
    public interface ICoordinateSystemViewModel { }
    public interface IDetachableCoordinateSystemViewModel { }
    public interface IPerspectiveRectangleViewModel { }
    public interface ICaliperViewModel { }
    public interface ICaliper3dViewModel { }
    public interface ICalibrationGridViewModel { }
    public interface IPointCloudViewModel { }
    public interface IBendLineMarkerViewModel { }
    public interface ICrackLineMarkerViewModel { }
    public interface IExtremeLineViewModel { }
    public interface ILadderMarkerViewModel { }
    public interface INetMarkerViewModel { }
    public interface IRosetteMarkerViewModel { }
    public interface ITorsionLineMarkerViewModel { }
    public interface ITransLineMarkerViewModel { }
    public class ValuedSegments { }
}

namespace WpfCanvas.Overlays.Markers.ViewModels.Extensions
{
    public class ExtremeLineColorConfig { }
}

namespace WpfCanvas.Overlays.Elements
{
    public interface ITransversalMarkerViewModel { }
}
