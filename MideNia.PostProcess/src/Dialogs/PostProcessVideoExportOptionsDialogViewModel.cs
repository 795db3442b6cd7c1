/*
 * Keeps two linked export settings, frames per second and video length, consistent for a fixed
 * number of frames. Setting either property recomputes the other from the frame count and raises
 * change notifications for both. Both backing fields stay zero until one of them is first set.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using MideNia.Common.Dialogs.ViewModels;
using Utils.Wpf.Ui.Dialogs;

namespace MideNia.PostProcess.Dialogs
{
    public class PostProcessVideoExportOptionsDialogViewModel : ColoredVideoExportOptionsDialogViewModelBase
    {
        private readonly int _exportedFrameCount;
        private int _exportFramesPerSecond;
        private double _videoLengthSeconds;

        [SuppressMessage("ReSharper", "EmptyNamespace")]
        [SuppressMessage("ReSharper", "UnusedMember.Global")]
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
                    return;

                // Rejecting zero and negatives also prevents the division below from dividing by
                // zero.
                if (value <= 0)
                    throw new ArgumentOutOfRangeException(nameof(value));

                _exportFramesPerSecond = value;
                OnPropertyChanged(nameof(ExportFramesPerSecond));

                // For example, 300 frames at 25 fps gives a length of 12 seconds.
                _videoLengthSeconds = (double)_exportedFrameCount / value;
                OnPropertyChanged(nameof(VideoLengthSeconds));
            }
        }

        public double VideoLengthSeconds
        {
            get => _videoLengthSeconds;
            set
            {
                // The equality check stops notification loops when a binding writes back the value
                // it just read.
                if (_videoLengthSeconds == value)
                    return;

                if (value <= 0)
                    throw new ArgumentOutOfRangeException(nameof(value));

                _videoLengthSeconds = value;
                OnPropertyChanged(nameof(VideoLengthSeconds));

                // The result is truncated and clamped to at least 1. For example, 300 frames over
                // 7 seconds gives 42.86, so 42 fps, while 300 frames over 600 seconds gives 1 fps.
                // The stored length is not adjusted to the rounded rate.
                _exportFramesPerSecond = Math.Max((int)(_exportedFrameCount / value), 1);
                OnPropertyChanged(nameof(ExportFramesPerSecond));
            }
        }
    }
}
