/*
 * Returns the spectra computed for one time index of the open offline method, together with that
 * frame's time stamp. The handler requires an open offline method with an image accessor and
 * returns default when no data have been computed. Otherwise it reads the frame info and gets the
 * computed spectrum value types from the measurement description handler. From these it builds two
 * parallel lists, frequencies and complex spectra, in the order of those value types.
 */
namespace Privenex.Application.PostProcessMeasurement.Queries
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Numerics;
    using System.Threading;
    using System.Threading.Tasks;
    using Common.Requests;
    using Requests.PostProcessMeasurement.Queries;
    using MediatR;
    using Requests.Measurement.Dtos;

    /// <summary>Handles retrieval of specific spectrum values.</summary>
    // ReSharper disable once UnusedType.Global - instantiated via reflection by mediator
    public class GetSpectrumValuesForTimeHandler :
        IRequestHandler<GetSpectrumValuesForTime, SpectrumValuesDto?>
    {
        private readonly Domain.Common.IDomainApp _app;

        // ---- Constructors ----------------

        public GetSpectrumValuesForTimeHandler(Domain.Common.IDomainApp app)
        {
            _app = app;
        }

        // ---- Public methods ----------------

        /// <summary>Handles the request.</summary>
        /// <param name="request">Request to be handled, provided by framework.</param>
        /// <param name="cancellationToken">Cancellation token, provided by framework.</param>
        /// <returns>The task object representing the asynchronous operation.</returns>
        public Task<SpectrumValuesDto?> Handle(GetSpectrumValuesForTime request, CancellationToken cancellationToken)
        {
            if (request is null)
            {
                throw new ArgumentNullException(nameof(request));
            }

            if (!request.TryGetOfflineMethodIdentity(_app, out var method))
            {
                throw new InvalidOperationException("Method must be open.");
            }

            if (method.ImagesAccessor is null)
            {
                throw new InvalidOperationException("ImageAccessor is not initialized.");
            }

            // A missing data storage means nothing has been computed yet, which is answered with
            // default rather than an error.
            if (method.DataStorage is null)
            {
                return Task.FromResult(default(SpectrumValuesDto))!;
            }

            // Only the frame's time stamp in seconds is taken from this info, as the DTO's time.
            var imageInfo = method.ImagesAccessor.GetImageInfo(request.TimeIndex);

            var valueTypes = Measurement.Queries.GetSpectrumValuesDescriptionHandler.GetComputedSpectrumValues(method);

            var computedValues = method.DataStorage.GetSpectrumValues(request.TimeIndex);
            // Entry i of this list and of the transformations list both belong to value type i. A
            // null entry gives a null Info, which is passed straight to GetFreqHz.
            var frequencies = new List<double[]>(valueTypes.Select(valueType =>
            {
                var values = computedValues[valueType];
                return Measurement.Queries.GetLastSpectrumValuesHandler.GetFreqHz(values?.Info);
            }));

            // A value type with null stored values gets a null spectrum in its slot, which keeps
            // both lists the same length and aligned.
            var transformations = new List<Complex[]?>(valueTypes.Select(valueType =>
            {
                var values = computedValues[valueType];
                return values?.Spectrum;
            }));

            return Task.FromResult(new SpectrumValuesDto(imageInfo.TimeStampSec, frequencies, transformations))!;
        }
    }
}
