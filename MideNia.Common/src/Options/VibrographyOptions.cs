using Privenex.Application.Requests.Methods.Dtos;
using GalriNor.Types.Geometry;
using PropertyChanged;
using System;
using System.ComponentModel;

namespace MideNia.Common.Options
{
    /// <summary>
    /// Model class for the options of vibrography.
    /// </summary>
    [AddINotifyPropertyChangedInterface]
    public class VibrographyOptions : INotifyPropertyChanged
    {
        /// <inheritdoc />
        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Gets or sets the length of the frequency history in seconds.
        /// </summary>
        public double FrequencyHistoryLengthSeconds { get; set; }

        /// <summary>
        /// Gets or sets the minimum window size for vibrography (the real window size can be larger if padding is enabled).
        /// </summary>
        public int MinWindowSizeSamples { get; private set; }

        /// <summary>
        /// Gets or sets the length of the signal used for computing vibrography.
        /// Padding is added if the length is larger than the signal length.
        /// </summary>
        public int WindowSizeSamples { get; set; }

        /// <summary>
        /// Gets or sets whether zero padding is applied for the computation of vibrography.
        /// </summary>
        public bool AllowZeroPadding { get; set; }

        /// <summary>
        /// Gets or sets the number of low-frequency bins skipped at the start of the spectrum.
        /// </summary>
        public int DcBinSkipCount { get; set; }

        /// <summary>
        /// Gets or sets the frequency range of detectables vibrations (i.e. those that are expressed in the DFT) in Hz.
        /// </summary>
        private Range2D DetectableFrequenciesHz { get; set; }

        /// <summary>
        /// Gets the string representing the <see cref="DetectableFrequenciesHz"/> property.
        /// </summary>
        public string DetectableFrequenciesString { get => $"{DetectableFrequenciesHz.Start:F3}Hz - {DetectableFrequenciesHz.End:F3}Hz"; }

        /// <summary>
        /// Gets the string representing the frequency step.
        /// </summary>
        public string FrequencyStepString { get => $"{DetectableFrequenciesHz.Start:F3}Hz"; }

        /// <summary>
        /// Gets the string representing the cutoff frequency below which bins are skipped.
        /// </summary>
        public string CutoffFrequencyString { get => $"{DcBinSkipCount * DetectableFrequenciesHz.Start:F3}Hz"; }

        /// <summary>
        /// Update from DTO
        /// </summary>
        /// <param name="dto"></param>
        public void UpdateFromDto(MethodVibrographyOptionsDto dto)
        {
            FrequencyHistoryLengthSeconds = dto.FrequencyHistoryLengthSeconds;

            // Before an info DTO has arrived, MinWindowSizeSamples is still 0, so this clamp has
            // no effect until the later update.
            WindowSizeSamples = dto.WindowSizeSamples.HasValue ? Math.Max(dto.WindowSizeSamples.Value, MinWindowSizeSamples) : MinWindowSizeSamples;
            // A stored window size means padding was enabled; a null one means the minimum window
            // is used.
            AllowZeroPadding = dto.WindowSizeSamples.HasValue;
            DcBinSkipCount = dto.DcBinSkipCount;
        }

        /// <summary>
        /// Update from DTO
        /// </summary>
        /// <param name="dto"></param>
        public void UpdateFromDto(MethodVibrographyInfoDto dto)
        {
            // Without padding the window follows the minimum exactly; with padding it is only
            // raised when it falls below the new minimum.
            if (!AllowZeroPadding || (WindowSizeSamples < dto.MinWindowSizeSamples))
            {
                WindowSizeSamples = dto.MinWindowSizeSamples;
            }

            // The minimum is stored after the comparison, because the check above has to use the
            // incoming value.
            MinWindowSizeSamples = dto.MinWindowSizeSamples;
            DetectableFrequenciesHz = dto.DetectableFrequenciesHz;
        }

        /// <summary>
        /// Creates the corresponding DTO
        /// </summary>
        /// <returns></returns>
        public MethodVibrographyOptionsDto CreateDto()
        {
            return new MethodVibrographyOptionsDto
            {
                FrequencyHistoryLengthSeconds = FrequencyHistoryLengthSeconds,

                WindowSizeSamples = AllowZeroPadding ? WindowSizeSamples : null,
                DcBinSkipCount = DcBinSkipCount
            };
        }
    }
}
