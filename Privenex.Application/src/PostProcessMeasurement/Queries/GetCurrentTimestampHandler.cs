/*
 * Returns the timestamp in seconds of the image at the requested time index in the open offline
 * method, or 0 when no offline method is open.
 */
using System;
using System.Threading;
using System.Threading.Tasks;

using Privenex.Domain.Common;
using Privenex.Domain.Methods;
using Privenex.Application.Common.Requests;
using Privenex.Application.Requests.PostProcessMeasurement.Queries;

using Utility.QueueableRequest;

namespace Privenex.Application.PostProcessMeasurement.Queries
{
   public class GetCurrentTimestampHandler : IQueueableRequestHandler<GetCurrentTimestamp, double>
   {
      private readonly IDomainApp _app;

      public GetCurrentTimestampHandler(IDomainApp app)
      {
         _app = app ?? throw new ArgumentNullException(nameof(app));
      }

      public Task<double> Handle(GetCurrentTimestamp request, CancellationToken cancellationToken)
      {
         // Returned when no measurements are open.
         const double defaultTimeStamp = 0;

         // A false lookup maps to the zero default, so callers can't tell that case from an image
         // stamped at 0 seconds.
         switch (request.TryGetOfflineMethodIdentity(_app, out OfflineMethod method))
         {
            case false:
               return Task.FromResult(defaultTimeStamp);
            default:
               // Once a method is open, the image accessor is required. A null accessor throws
               // instead of falling back to 0.
               if (method.ImagesAccessor is null)
                  throw new InvalidOperationException("ImagesAccessor must be initialized.");

               // No range check is done here before the index reaches GetImageInfo.
               var info = method.ImagesAccessor.GetImageInfo(request.TimeIndex);
               return Task.FromResult(info.TimeStampSec);
         }
      }
   }
}
