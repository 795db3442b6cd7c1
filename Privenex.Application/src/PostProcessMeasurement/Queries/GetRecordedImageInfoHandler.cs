/*
 * Reports the frame count and areas of interest recorded for the open offline method, or null when
 * none is open. The count comes from the method's image accessor and the areas from its image
 * setup.
 */
using System;
using System.Threading;
using System.Threading.Tasks;

using Privenex.Domain.Common;
using Privenex.Domain.Methods;
using Privenex.Application.Common;
using Privenex.Application.Common.Requests;
using Privenex.Application.PostProcessMeasurement.Queries;
using Privenex.Application.Requests.PostProcessMeasurement.Dtos;
using Privenex.Application.Requests.PostProcessMeasurement.Queries;
using Utility.QueueableRequest;

namespace Privenex.Application.PostProcessMeasurement.Queries
{
   public class GetRecordedImageInfoHandler : IQueueableRequestHandler<GetRecordedImagesInfo, RecordedImagesInfoDto>
   {
      private readonly IDomainApp _app;

      public GetRecordedImageInfoHandler(IDomainApp app)
      {
         _app = app ?? throw new ArgumentNullException(nameof(app));
      }

      public Task<RecordedImagesInfoDto> Handle(GetRecordedImagesInfo request, CancellationToken cancellationToken)
      {
         if (!request.TryGetOfflineMethodIdentity(_app, out OfflineMethod method))
            return Task.FromResult<RecordedImagesInfoDto>(null);

         // An open method without an image accessor is treated as a broken state and throws rather
         // than returning null.
         if (method.ImagesAccessor is null)
            throw new InvalidOperationException("ImageAccessor must be set.");

         // Both fields are read from the same open method at call time, so they describe the
         // record as currently loaded.
         var dto = new RecordedImagesInfoDto()
         {
            ImageCount = method.ImagesAccessor.FramesCount,
            AoIs = method.ImageSetup.AoIs
         };

         return Task.FromResult(dto);
      }
   }
}
