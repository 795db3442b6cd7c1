/*
 * All members but SubscribeEvents return a Task for the caller to await. Methods are opened by
 * name with a 3-D flag, and recorders by method id. The method close calls take the id, while the
 * recorder close calls take no arguments. The measurement goes through start, pause, resume and
 * stop, with a separate stop for offline runs.
 */
using System.Threading.Tasks;

namespace MideNia.Common.Workflow;

/// <summary>
/// Opens and closes methods and recorders and drives the measurement, showing progress while the
/// application layer works.
/// </summary>
public interface IUiWorkflowManager
{
    void SubscribeEvents();
    Task NavigateToStartPageAsync(bool isFirstRun);
    Task OpenMethodAsync(string methodName, bool is3dMethod);
    Task OpenMethodForPostProcessAsync(string methodName, string initialRecordName, bool is3dMethod);
    Task OpenOfflineMethodResultsAsync(string methodName, string recordName, string resultsName, bool is3dMethod);
    Task OpenDynamicRecorderForMethodAsync(string methodId, bool is3D);
    Task OpenHighSpeedRecorderForMethodAsync(string methodId, bool is3D);
    Task CloseCurrentMethodAsync(string methodId);
    Task CloseCurrentPostProcessMethodAsync(string methodId);
    Task CloseDynamicRecorderAsync();
    Task CloseHighSpeedRecorderAsync();
    Task StartMeasurementAsync();
    Task PauseMeasurementAsync();
    Task ResumeMeasurementAsync();
    Task StopMeasurementAsync();
    Task StopOfflineMeasurementAsync();
}
