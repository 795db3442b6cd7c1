/*
 * Change-notifying playback contract: StartAsync plays an index range at a recording frame rate
 * with a callback, speed and repeat are adjustable, and StopAsync ends it.
 */
using System;
using System.Threading.Tasks;
namespace MideNia.PostProcess.Utilities
{
    public interface IPlaybackService : System.ComponentModel.INotifyPropertyChanged
    {
        bool IsRunning { get; }
        double PlaybackSpeed { get; set; }
        bool RepeatPlayback { get; set; }
        Task StartAsync(int recordingFps, int startIndex, int firstIndex, int lastIndex, Action<int, bool> onTickAction);
        Task StopAsync();
    }
}
