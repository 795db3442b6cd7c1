/*
 * Builds a snapshot of the latest spectra from the app's method computer, pairing each computed
 * spectrum value of the open method with a frequency axis and its amplitudes. The value ids come
 * from GetSpectrumValuesDescriptionHandler.GetComputedSpectrumValues, so both lists follow that
 * handler's description order. A missing method, computer or spectra set gives a null result.
 */
namespace Privenex.Application.Measurement.Queries
{
    using Privenex.Application.Common.Requests;
    using Privenex.Application.Requests.Measurement.Dtos;
    using Privenex.Application.Requests.Measurement.Queries;
    using Privenex.Domain.Common;
    using Privenex.Domain.Computation;
    using Privenex.Domain.Methods.Values;
    using System.Linq;
    using System.Numerics;
    using System.Threading;
    using System.Threading.Tasks;
    using Utility.QueueableRequest;

    public class GetLastSpectrumValuesHandler : IQueueableRequestHandler<GetLastSpectrumValues, SpectrumValuesDto>
    {
        private readonly IDomainApp _app;

        public GetLastSpectrumValuesHandler(IDomainApp app) =>
            _app = app;

        public Task<SpectrumValuesDto> Handle(GetLastSpectrumValues request, CancellationToken cancellationToken)
        {
            // The computer is read once into a local, so the null check and the GetLastSpectra
            // call below both see the same instance.
            var computer = _app.MethodComputer;

            if (!request.TryGetMethodIdentity(_app, out var method) ||
                computer is null)
            {
                return Task.FromResult((SpectrumValuesDto)null);
            }

            var valueTypes = GetSpectrumValuesDescriptionHandler.GetComputedSpectrumValues(method);

            // The timestamp returned with the spectra is passed straight into the DTO.
            var computedValues = computer.GetLastSpectra(out var timestamp);
            if (computedValues is null)
            {
                return Task.FromResult((SpectrumValuesDto)null);
            }

            // A null entry for a value id gives a null axis through the null-conditional, and
            // GetFreqHz passes that null on, so the index of each item still matches valueTypes.
            var freqsHz = valueTypes
                .Select(valueType => computedValues[valueType]?.Item1)
                .Select(GetFreqHz)
                .ToList();

            // Amplitudes are taken in the same valueTypes order, so freqsHz[i] and amplitudes[i]
            // describe the same spectrum value.
            var amplitudes = valueTypes
                .Select(valueType => computedValues[valueType])
                .Select(result => result?.Item2)
                .ToList();

            return Task.FromResult(new SpectrumValuesDto(timestamp, freqsHz, amplitudes));
        }

        /// <summary>
        /// Builds a frequency axis of BinCount points that starts at 0 Hz and steps by
        /// FreqResolutionHz; for example, 4 bins at 2.5 Hz give 0, 2.5, 5 and 7.5. A null info
        /// gives null, and a bin count of zero gives an empty array.
        /// </summary>
        internal static double[] GetFreqHz(ProminentFrequencyInfo info)
        {
            if (info is null)
                return null;

            var freqsHz = new double[info.BinCount];
            var resolution = info.FreqResolutionHz;

            var freq = 0.0;
            for (int i = 0; i < freqsHz.Length; i++)
            {
                freqsHz[i] = freq;
                freq += resolution;
            }

            return freqsHz;
        }
    }
}
