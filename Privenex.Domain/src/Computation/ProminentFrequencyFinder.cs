/*
 * Finds the dominant frequency in a uniformly sampled real signal. It uses an unscaled forward FFT
 * and picks the bin with the largest magnitude between the skipped DC bins and the Nyquist bin.
 * ProminentFrequencyInfo stores the time span, FFT size, winning bin and amplitude. It derives the
 * frequency resolution, the bin frequency and the detectable range from these values through the
 * finder's static helpers.
 */
using System;
using System.ComponentModel;
using System.Numerics;
using GalriNor.Types.Geometry;
using MathNet.Numerics;
using MathNet.Numerics.IntegralTransforms;

namespace Privenex.Domain.Computation
{
    [ImmutableObject(true)]
    public class ProminentFrequencyInfo
    {
        public double TimeSpanSec { get; }
        public int FftSize { get; }

        public int BinCount => ProminentFrequencyFinder.GetRealBinCount(FftSize);

        /// <summary>
        /// Throws for an FFT size below 2, like BinCount. DetectableFrequenciesHz guards against
        /// this.
        /// </summary>
        public double FreqResolutionHz =>
            ProminentFrequencyFinder.GetFreqResolutionHz(TimeSpanSec, FftSize);

        public double MaxDetectableFreqHz => (BinCount - 1) * FreqResolutionHz;

        /// <summary>
        /// Starts at bin 1 rather than 0, since bin 0 is the constant (DC) part of the signal.
        /// </summary>
        public Range2D DetectableFrequenciesHz
        {
            get
            {
                if (FftSize < ProminentFrequencyFinder.MinSampleCount)
                    return Range2D.Empty;

                return new Range2D(FreqResolutionHz, MaxDetectableFreqHz);
            }
        }

        public int MaxBinIndex { get; }
        public double FreqHz => MaxBinIndex * FreqResolutionHz;
        public double Amplitude { get; }

        public ProminentFrequencyInfo(double timeSpanSec, int fftSize, int maxBinIndex, double amplitude)
        {
            TimeSpanSec = timeSpanSec;
            FftSize = fftSize;
            MaxBinIndex = maxBinIndex;
            Amplitude = amplitude;
        }

        public override string ToString() =>
            $"{FreqResolutionHz:F3}Hz<={FreqHz:F3}Hz@{Amplitude:F1}<={MaxDetectableFreqHz:F3}Hz";
    }

    internal static class ProminentFrequencyFinder
    {
        public const int MinSampleCount = 2;

        /// <summary>
        /// A real signal of n samples has n/2 + 1 distinct bins, from DC to Nyquist. For example, n
        /// = 8 gives 5 bins and n = 9 also gives 5.
        /// </summary>
        public static int GetRealBinCount(int fftSize)
        {
            if (fftSize < MinSampleCount)
                throw new ArgumentOutOfRangeException(nameof(fftSize));

            return fftSize / 2 + 1;
        }

        public static double GetFreqResolutionHz(double timeSpanSec, int fftSize)
        {
            if (fftSize < MinSampleCount)
                throw new ArgumentOutOfRangeException(nameof(fftSize));

            // Treats the time span as covering n−1 sample intervals. The sample rate is therefore
            // (n−1)/T, and each bin is that rate divided by n. For example, n = 8 and T = 3.5 s
            // give 7/28 = 0.25 Hz per bin, and a maximum of 4 × 0.25 = 1 Hz.
            return (fftSize - 1) / (fftSize * timeSpanSec);
        }

        public static ProminentFrequencyInfo FindFrequencyReal(double timeSpanSec, Complex[] csMod,
                                                               int dcBinSkipCount)
        {
            if (timeSpanSec <= 0)
                throw new ArgumentOutOfRangeException(nameof(timeSpanSec));

            int n = csMod.Length;
            // Runs before the transform, so fewer than 2 samples throw without changing the input.
            int resultSize = GetRealBinCount(n);
            // Fourier.Forward overwrites csMod in place, so the caller's array holds the spectrum
            // afterwards.
            Fourier.Forward(csMod, FourierOptions.NoScaling);

            double maxSqrMag = 0;
            int maxBinI = 0;

            // Find a freq (between 0 and Nyquist freq) with max mag.
            // 0 frequency is a bias (DC) component
            for (int binI = dcBinSkipCount; binI < resultSize; binI++)
            {
                double sqrMag = csMod[binI].MagnitudeSquared();

                // The strict comparison keeps the lower bin when two bins tie. If every scanned
                // bin is zero, or the skip count reaches the bin count, the result is bin 0 with
                // amplitude 0.
                if (maxSqrMag < sqrMag)
                {
                    maxBinI = binI;
                    maxSqrMag = sqrMag;
                }
            }

            // The transform is unscaled, so dividing by n brings the magnitude back to the
            // signal's units.
            double mag = Math.Sqrt(maxSqrMag) / n;

            return new ProminentFrequencyInfo(timeSpanSec, n, maxBinI, mag);
        }
    }
}
