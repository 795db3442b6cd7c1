/*
 * Lists every computed frame of the open offline method with its timestamp and all of its computed
 * values. Handle resolves the offline method from the request. It reads timestamps through the
 * method's image accessor and values from the method, then builds one ComputedValuesDto per
 * computed index. A missing method yields null, and a missing data storage yields an empty list.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Privenex.Application.Common.Requests;
using Privenex.Application.Methods.Dtos;
using Privenex.Application.Requests.Measurement.Dtos;
using Privenex.Application.Requests.PostProcessMeasurement.Queries;
using Privenex.Domain.Common;
using Privenex.Domain.Methods;
using Privenex.Domain.Methods.Values;
using CameraLibrary.Common.ImageSource.RandomAccess;
using MediatR;
using Utility.QueueableRequest;

namespace Privenex.Application.PostProcessMeasurement.Queries
{
    public class GetAllComputedValuesHandler : IQueueableRequestHandler<GetAllComputedValues, List<ComputedValuesDto>>
    {
        private readonly IDomainApp _app;

        public GetAllComputedValuesHandler(IDomainApp app)
        {
            _app = app ?? throw new ArgumentNullException(nameof(app));
        }

        public Task<List<ComputedValuesDto>> Handle(GetAllComputedValues request, CancellationToken cancellationToken)
        {
            // Null, not an empty list, tells the caller that no offline method matched the
            // request.
            if (!request.TryGetOfflineMethodIdentity(_app, out var offlineMethod))
                return Task.FromResult<List<ComputedValuesDto>>(null);

            var imageAccessor = offlineMethod.ImagesAccessor;
            var dataStorage = offlineMethod.DataStorage;
            var dtos = new List<ComputedValuesDto>();

            // The image accessor is checked before data storage, so a method lacking both throws
            // rather than returning an empty list.
            if (imageAccessor == null)
                throw new InvalidOperationException("ImageAccessor is not initialized.");

            if (dataStorage == null)
                return Task.FromResult(dtos);

            foreach (var index in offlineMethod.EnumerateComputedIndices())
            {
                var imageInfo = imageAccessor.GetImageInfo(index);
                var values = offlineMethod.GetComputedValues(index);

                // Map all values dynamically using the method's value types
                var valueDtos = offlineMethod
                    .GetComputedValueTypes()
                    .Select(valueType => values[valueType].ToNullableComputedValueDto())
                    .ToList();

                var computedValuesDto = new ComputedValuesDto
                {
                    Values = valueDtos,
                    TimeStampSeconds = imageInfo.TimeStampSec
                };

                dtos.Add(computedValuesDto);
            }

            return Task.FromResult(dtos);
        }
    }
}
