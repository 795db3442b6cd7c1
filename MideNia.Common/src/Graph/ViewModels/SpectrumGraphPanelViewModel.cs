/*
 * View model for a spectrum graph panel that fetches the latest spectrum through MediatR while a
 * measurement runs. It redraws one line series per spectrum, in decibels. Before a measurement
 * starts, it loads the vibrography options and info to learn how many leading DC bins to drop and
 * the highest detectable frequency, which caps the frequency axis. ProcessDataAsync returns false
 * without drawing when the panel is suspended, when no data arrives or when the measurement has
 * stopped. Otherwise it rewrites the series points in place.
 */
using Privenex.Application.Requests.Measurement.Dtos;
using Privenex.Application.Requests.Measurement.Queries;
using Privenex.Application.Requests.Methods.Dtos;
using Privenex.Application.Requests.Methods.Queries;
using MideNia.Common.Commands;
using MideNia.Common.Resources;
using MediatR;
using OxyPlot;
using OxyPlot.Axes;
using OxyPlot.Series;
using Prism.Commands;
using Prism.Events;
using Prism.Services.Dialogs;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;
using Utils.Logger;

namespace MideNia.Common.Graph.ViewModels
{
    public class SpectrumGraphPanelViewModel : GraphPanelViewModelBase<ComputedValueDescriptionDto>, ISpectrumGraphPanelViewModel
    {
        private double _maxDetectableFrequencyHz;
        private int _dcBinSkipCount;
        /// <summary>
        /// Reference magnitude for the decibel conversion; with 1, the result is simply 20 times
        /// log10 of the raw magnitude.
        /// </summary>
        private const double DbRefValue = 1;
        private bool _isSuspended;
        public bool IsSuspended
        {
            get => _isSuspended;
            set
            {
                if (_isSuspended == value)
                    return;

                _isSuspended = value;
                RaisePropertyChanged(new System.ComponentModel.PropertyChangedEventArgs(nameof(IsSuspended)));
            }
        }

        public SpectrumGraphPanelViewModel(IMediator mediator, Privenex.Infrastructure.IUiUpdateTimer uiTimer) : base(mediator, uiTimer)
        {
            XAxisTitle = Strings.Frequency + " [Hz]";
            YAxisTitle = "[dB]";
        }

        protected override async Task<List<ComputedValueDescriptionDto>> GetComputedValueDescriptionDtosAsync()
        {
            if (MethodId == null)
                throw new InvalidOperationException("Method must be open.");

            var query = new GetSpectrumValuesDescription(MethodId);
            return await Mediator.Send(query);
        }

        protected override async Task OnMeasurementStarting()
        {
            await base.OnMeasurementStarting();

            var query = new GetMethodVibrographyOptions(MethodId);
            var vibrographyOptions = await Mediator.Send(query);
            var queryInfo = new GetMethodVibrographyInfo(MethodId, vibrographyOptions.FrequencyHistoryLengthSeconds, vibrographyOptions.WindowSizeSamples);
            var vibrographyInfo = await Mediator.Send(queryInfo);
            // Both values are kept in fields and read on every redraw by
            // ShowDataForSingleTimeMoment.
            _maxDetectableFrequencyHz = vibrographyInfo.DetectableFrequenciesHz.End;
            _dcBinSkipCount = vibrographyOptions.DcBinSkipCount;
        }

        protected override async Task<bool> ProcessDataAsync()
        {
            if (IsSuspended)
            {
                return false;
            }

            if (MethodId == null)
                throw new InvalidOperationException("Method must be open.");

            var query = new GetLastSpectrumValues(MethodId, true);
            var dto = await Mediator.Send(query);

            // The measurement is checked after the await, so a run that stopped while the query
            // was pending leaves the plot unchanged.
            if (dto == null || !IsMeasurementRunning)
            {
                return false;
            }

            ShowDataForSingleTimeMoment(dto);
            return true;
        }

        protected void ShowDataForSingleTimeMoment(SpectrumValuesDto dto)
        {
            List<LineSeries> series = PlotModel.Series.OfType<LineSeries>().ToList();

            // Series and spectra are paired by index, so their counts must match exactly.
            if (dto.Values.Count != series.Count)
            {
                throw new InvalidOperationException($"Expected exactly {PlotModel.Series.Count} items(s), got {dto.Values.Count}.");
            }

            for (int i = 0; i < dto.Values.Count; i++)
            {
                List<DataPoint> points = series[i].Points;
                // Points are cleared before the null check, so a spectrum with missing frequencies
                // or values leaves its series empty.
                points.Clear();

                double[] frequenciesHz = dto.FrequenciesHz[i];
                System.Numerics.Complex[] values = dto.Values[i];

                if (frequenciesHz != null && values != null)
                {
                    // Every frequency is used to index into values, so values needs at least as
                    // many entries.
                    if (frequenciesHz.Length > values.Length)
                        throw new InvalidOperationException($"Number of frequencies {frequenciesHz.Length} must be <= than number of values {values.Length}.");

                    // Skip drops the first _dcBinSkipCount frequencies, but j restarts at zero, so
                    // j + _dcBinSkipCount realigns it. With a skip of 2, the third frequency pairs
                    // with values[2]. A skip at or beyond the array length yields no points.
                    var newPoints = frequenciesHz
                        .Skip(_dcBinSkipCount)
                        .Select((fHz, j) => new DataPoint(fHz, ToDecibels(values[j + _dcBinSkipCount].Magnitude, DbRefValue)));

                    points.AddRange(newPoints);
                    // When the data reaches past the stored limit, the limit grows and the axis
                    // maximum is left as it is. Otherwise the first axis is pinned to the limit.
                    // For example, with a limit of 500 Hz and data up to 480 Hz, Maximum becomes
                    // 500.
                    var max = frequenciesHz.Max();
                    if (max >= _maxDetectableFrequencyHz)
                    {
                        _maxDetectableFrequencyHz = max;
                    }
                    else
                    {
                        PlotModel.Axes[0].Maximum = _maxDetectableFrequencyHz;
                    }
                }
            }
        }

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        private static double ToDecibels(double v, double refValue)
        {
            // A reference near zero gives NaN instead of a division by zero. A zero magnitude
            // gives negative infinity, and a magnitude of 10 against a reference of 1 gives 20 dB.
            return Math.Abs(refValue) > 1e-12 ? 20.0 * Math.Log10(v / refValue) : double.NaN;
        }
    }
}
