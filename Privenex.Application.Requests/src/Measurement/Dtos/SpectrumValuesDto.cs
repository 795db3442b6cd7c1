/*
 * Holds one timestamped spectrum set whose frequency and value lists pair up by index. The
 * constructor throws ArgumentException when the two list counts differ, but it does not compare
 * the lengths of the inner arrays.
 */
using System;
using System.Collections.Generic;
using System.Numerics;

namespace Privenex.Application.Requests.Measurement.Dtos
{
    public class SpectrumValuesDto
    {
        public double TimeStampSeconds { get; }

        public List<double[]> FrequenciesHz { get; }
        public List<Complex[]> Values { get; }

        public SpectrumValuesDto(double timeStampSeconds, List<double[]> frequenciesHz, List<Complex[]> values)
        {
            if (frequenciesHz.Count != values.Count)
                throw new ArgumentException("Frequencies and values must have the same length.");
            TimeStampSeconds = timeStampSeconds;
            FrequenciesHz = frequenciesHz;
            Values = values;
        }
    }
}
