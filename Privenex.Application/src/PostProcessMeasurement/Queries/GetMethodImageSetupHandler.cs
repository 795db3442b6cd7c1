/*
 * Maps the image display setup of the open offline method into a MethodBasicImageSetupDto. The DTO
 * carries the camera rotation, converted via MethodAssembler, and the flags for the coordinate
 * system, secondary cameras and point mapping to the first camera, plus the line width multiplier.
 * When no offline method is open, the result is null.
 */
using System;
using System.Threading;
using System.Threading.Tasks;

using Privenex.Domain.Common;
using Privenex.Domain.Methods;
using Privenex.Application.Common.Requests;
using Privenex.Application.Methods.Dtos;
using Privenex.Application.Requests.PostProcessMeasurement.Queries;
using Privenex.Application.Requests.Methods.Dtos;

using Utility.QueueableRequest;

namespace Privenex.Application.PostProcessMeasurement.Queries
{
   public class GetMethodImageSetupHandler : IQueueableRequestHandler<GetMethodImageSetup, MethodBasicImageSetupDto>
   {
      private readonly IDomainApp _app;

      public GetMethodImageSetupHandler(IDomainApp app)
      {
         _app = app ?? throw new ArgumentNullException(nameof(app));
      }

      public Task<MethodBasicImageSetupDto> Handle(GetMethodImageSetup request, CancellationToken cancellationToken)
      {
         switch (request.TryGetOfflineMethodIdentity(_app, out OfflineMethod method))
         {
            case false:
               return Task.FromResult<MethodBasicImageSetupDto>(null);
            default:
               var imageSetup = method.ImageSetup;

               // Only these five settings are copied. The rotation is the only one that needs
               // converting to a DTO type.
               var dto = new MethodBasicImageSetupDto()
               {
                  CameraRotation = MethodAssembler.CameraRotationToDto(imageSetup.ImageRotation),
                  IsCoordinateSystemShown = imageSetup.IsCoordinateSystemShown,
                  AreSecondaryCamerasShown = imageSetup.AreSecondaryCamerasShown,
                  ArePointsMappedToFirstCamera = imageSetup.ArePointsMappedToFirstCamera,
                  LineWidthMultiplier = imageSetup.LineWidthMultiplier
               };

               return Task.FromResult(dto);
         }
      }
   }
}
