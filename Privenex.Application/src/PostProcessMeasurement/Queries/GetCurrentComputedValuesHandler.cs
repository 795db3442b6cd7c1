/*
 * Answers a request for the computed values of the open offline method at one time index, paired
 * with the timestamp of that image. It finds the method through the request and IDomainApp and
 * checks the image accessor and data storage. It then reads the image info and the values for the
 * same TimeIndex and lists them in the order given by GetComputedValueTypes. The result is built
 * synchronously and returned as a completed task.
 */
using System;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;

using Privenex.Domain.Common;
using Privenex.Domain.Methods;
using Privenex.Domain.Methods.Values;

using Privenex.Application.Common.Requests;
using Privenex.Application.Methods.Dtos;
using Privenex.Application.Requests.PostProcessMeasurement.Queries;
using Privenex.Application.Requests.Measurement.Dtos;


using Utility.QueueableRequest;

namespace Privenex.Application.PostProcessMeasurement.Queries
{
   public class GetCurrentComputedValuesHandler : IQueueableRequestHandler<GetCurrentComputedValues, ComputedValuesDto>
   {
      private readonly IDomainApp _app;

      public GetCurrentComputedValuesHandler(IDomainApp app)
      {
         _app = app ?? throw new ArgumentNullException(nameof(app));
      }

      public Task<ComputedValuesDto> Handle(GetCurrentComputedValues request, CancellationToken cancellationToken)
      {
         if (request is null)
            throw new ArgumentNullException(nameof(request));

         // This query should be called fast to quickly display updated values.

         if (!request.TryGetOfflineMethodIdentity(_app, out OfflineMethod method))
            return Task.FromResult<ComputedValuesDto>(null);

         if (method.ImagesAccessor is null)
            throw new InvalidOperationException("ImageAccessor is not initialized.");

         // Unlike a missing accessor, missing data storage is treated as a normal state here. It
         // gives a null result and is checked before any values are read.
         if (method.DataStorage is null)
            return Task.FromResult<ComputedValuesDto>(null);

         var imageInfo = method.ImagesAccessor.GetImageInfo(request.TimeIndex);
         var computedValues = method.GetComputedValues(request.TimeIndex);

         // One DTO is made per value type, in the type list's order. Each value comes from the
         // per-type indexer of the computed values.
         var dtoList = method.GetComputedValueTypes()
                             .Select(valueType => computedValues[valueType].ToNullableComputedValueDto())
                             .ToList();

         var dto = new ComputedValuesDto()
         {
            Values = dtoList,
            TimeStampSeconds = imageInfo.TimeStampSec
         };

         return Task.FromResult(dto);
      }
   }
}
