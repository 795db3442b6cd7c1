/*
 * Method-specific contract for stepping through recorded images: a settable current index between
 * the first and last indices, a computation range with a settable flag for whether it can be set,
 * the recording frame rate, and async calls that abort playback or wait for a pending seek.
 */
using System.Threading;
using System.Threading.Tasks;
using MideNia.Common.Measurement.ViewModels;

namespace MideNia.PostProcess.ViewModels
{
    public interface IDataSeekerViewModel : IMethodSpecificViewModel
    {
        int CurrentImageIndex { get; set; }
        int LastImageIndex { get; }
        int ComputationRangeStartIndex { get; }
        int ComputationRangeEndIndex { get; }
        bool IsComputationRangeSettable { get; set; }
        int GetFirstImageIndex();
        Task<int> GetRecordingFps();
        Task AbortPlaybackAsync();
        Task WaitForSeekToFinish(CancellationToken token);
    }
}
