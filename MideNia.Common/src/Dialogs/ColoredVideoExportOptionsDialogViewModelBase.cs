/*
 * Builds the encoder and codec choices for a colored video export dialog. Every VideoEncoderDto
 * value starts out mapped to its description. MjpegIndividualImages is removed when the VCM
 * encoder is unsupported or reports no codecs. The first codec is preselected. Changing
 * SelectedEncoder also re-notifies IsCodecSelectionEnabled, which is true only for
 * MjpegIndividualImages with at least one codec. Path handling and close validation come from
 * VideoExportOptionsDialogViewModelBase.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Privenex.Application.Requests.Measurement.Dtos;
using Utils.Common.Extensions;
using Utils.Wpf.Ui.Dialogs;
using Mpeg4VcmVideoEncoder = SharpAvi.Codecs.Mpeg4VcmVideoEncoder;

namespace MideNia.Common.Dialogs
{
    public abstract class ColoredVideoExportOptionsDialogViewModelBase : VideoExportOptionsDialogViewModelBase
    {
        /// <summary>
        /// Starts as Uncompressed, which is never removed from AvailableEncoders.
        /// </summary>
        private VideoEncoderDto _selectedEncoder = VideoEncoderDto.Uncompressed;

        protected ColoredVideoExportOptionsDialogViewModelBase(IDialogService dialogService)
            : base(dialogService)
        {
            var availableEncoders = Enum.GetValues(typeof(VideoEncoderDto))
                .Cast<VideoEncoderDto>()
                .ToDictionary(item => item, item => item.GetDescription());
            var isVcmVideoEncoderSupported = Mpeg4VcmVideoEncoder.IsSupported();
            var codecs = Mpeg4VcmVideoEncoder.GetAvailableCodecs()
                .ToDictionary(item => item.Codec.ToString(), item => item.Name);
            if (!isVcmVideoEncoderSupported || codecs.Count == 0)
            {
                availableEncoders.Remove(VideoEncoderDto.MjpegIndividualImages);
            }

            AvailableEncoders = availableEncoders;
            AvailableCodecs = codecs;
            if (codecs.Any())
            {
                // With no codecs, SelectedCodec stays at its default null.
                SelectedCodec = codecs.Keys.First();
            }
        }

        public IReadOnlyDictionary<VideoEncoderDto, string> AvailableEncoders { get; }

        public VideoEncoderDto SelectedEncoder
        {
            get => _selectedEncoder;
            set
            {
                if (_selectedEncoder == value)
                {
                    return;
                }

                _selectedEncoder = value;
                // IsCodecSelectionEnabled is computed from SelectedEncoder and has no setter of
                // its own, so its binding must be told to re-read it here.
                OnPropertyChanged(nameof(IsCodecSelectionEnabled));

                OnPropertyChanged();
            }
        }

        public bool IsCodecSelectionEnabled => SelectedEncoder == VideoEncoderDto.MjpegIndividualImages && AvailableCodecs.Any();

        public override IReadOnlyDictionary<string, string> AvailableCodecs { get; }
    }
}
