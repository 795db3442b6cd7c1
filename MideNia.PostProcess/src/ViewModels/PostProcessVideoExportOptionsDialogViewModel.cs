/*
 * Keeps an export's frame rate and video length consistent for a fixed frame count given at
 * construction. Setting either property recomputes the other and raises change notifications for
 * both; a value of zero or less throws.
 */
using System;
using MideNia.Common.Dialogs;
using Utils.Wpf.Ui.Dialogs;

namespace MideNia.PostProcess.ViewModels
{
    public class PostProcessVideoExportOptionsDialogViewModel : ColoredVideoExportOptionsDialogViewModelBase
    {
        private readonly int _exportedFrameCount;
        private int _exportFramesPerSecond;
        private double _videoLengthSeconds;

        public PostProcessVideoExportOptionsDialogViewModel(IDialogService dialogService, int exportedFrameCount)
            : base(dialogService)
        {
            _exportedFrameCount = exportedFrameCount;
        }
        
        public int ExportFramesPerSecond
        {
            get => _exportFramesPerSecond;
            set
            {
                if (_exportFramesPerSecond == value)
                {
                    return;
                }

                if (value <= 0)
                {
                    throw new ArgumentOutOfRangeException(nameof(value));
                }

                _exportFramesPerSecond = value;
                OnPropertyChanged(nameof(ExportFramesPerSecond));

                // For example, 300 frames at 25 fps give 12 seconds.
                _videoLengthSeconds = (double) _exportedFrameCount / value;
                OnPropertyChanged(nameof(VideoLengthSeconds));
            }
        }

        public double VideoLengthSeconds
        {
            get => _videoLengthSeconds;
            set
            {
                if (_videoLengthSeconds == value)
                {
                    return;
                }

                if (value <= 0)
                {
                    throw new ArgumentOutOfRangeException(nameof(value));
                }

                _videoLengthSeconds = value;
                OnPropertyChanged(nameof(VideoLengthSeconds));

                // Truncated to an integer and never below 1: 300 frames over 7 s give 42 fps, and
                // over 1000 s give 1. The length keeps the value typed in, so it can differ from
                // count divided by fps.
                _exportFramesPerSecond = Math.Max((int) (_exportedFrameCount / value), 1);
                OnPropertyChanged(nameof(ExportFramesPerSecond));
            }
        }
    }
}
