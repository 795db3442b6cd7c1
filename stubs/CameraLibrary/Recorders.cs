// Stand-in for CameraLibrary, which no registry here serves: recorder groups of cameras that record on their own memory; no such camera exists here, so none is ever created from a device.
namespace CameraLibrary.Common.Dynamic
{
    public interface IDynamicRecorder : IDisposable { }

    public class DynamicRecorderGroup : IDisposable
    {
        private readonly IReadOnlyList<IDynamicRecorder> _recorders;

        public DynamicRecorderGroup(IReadOnlyList<IDynamicRecorder> recorders) { _recorders = recorders; }

        public int RecorderCount => _recorders.Count;

        public void Dispose()
        {
            foreach (var r in _recorders) r.Dispose();
        }
    }
}

namespace CameraLibrary.Common.HighSpeed
{
    public interface IHighSpeedRecorder : IDisposable { }

    public class HighSpeedRecorderGroup : IDisposable
    {
        private readonly IReadOnlyList<IHighSpeedRecorder> _recorders;

        public HighSpeedRecorderGroup(IReadOnlyList<IHighSpeedRecorder> recorders) { _recorders = recorders; }

        public int RecorderCount => _recorders.Count;

        public void Dispose()
        {
            foreach (var r in _recorders) r.Dispose();
        }
    }
}
