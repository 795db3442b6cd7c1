/*
 * Answers a request for the computed input values of the open offline method at one time index,
 * together with the timestamp of the image at that index. The handler finds the method through the
 * request's TryGetOfflineMethodIdentity against the shared IDomainApp. It reads the image info and
 * the computed input values for the same TimeIndex, then orders the output by the method's list of
 * computed input value types. The work runs synchronously, and the result is wrapped in a
 * completed task.
 */
using System;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;

using Privenex.Domain.Common;
using Privenex.Domain.Methods;
using Privenex.Domain.Methods.Values;
using Privenex.Application.Common.Requests;
using Privenex.Application.Requests.PostProcessMeasurement.Queries;
using Privenex.Application.Requests.Measurement.Dtos;
using Privenex.Application.Methods.Dtos;

using Utility.QueueableRequest;

namespace Privenex.Application.PostProcessMeasurement.Queries
{
   public class GetCurrentComputedInputValuesHandler : IQueueableRequestHandler<GetCurrentComputedInputValues, ComputedValuesDto>
   {
      private readonly IDomainApp _app;

      public GetCurrentComputedInputValuesHandler(IDomainApp app)
      {
         _app = app ?? throw new ArgumentNullException(nameof(app));
      }

      public Task<ComputedValuesDto> Handle(GetCurrentComputedInputValues request, CancellationToken cancellationToken)
      {
         if (request is null)
            throw new ArgumentNullException(nameof(request));

         // This query should be called fast to quickly display updated values.

         if (!request.TryGetOfflineMethodIdentity(_app, out OfflineMethod method))
            return Task.FromResult<ComputedValuesDto>(null);

         // A missing image accessor is treated as a broken state and throws. A missing method,
         // checked just above, gives a null result instead.
         if (method.ImagesAccessor is null)
            throw new InvalidOperationException("ImageAccessor is not initialized.");

         var imageInfo = method.ImagesAccessor.GetImageInfo(request.TimeIndex);
         var computedValues = method.GetComputedInputValues(request.TimeIndex);

         // The type list fixes the order and count of Values. Each type is looked up through the
         // computed values' indexer and converted with ToNullableComputedValueDto.
         var dtoList = method.GetComputedInputValueTypes()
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
