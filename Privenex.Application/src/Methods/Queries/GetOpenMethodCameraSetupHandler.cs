using System;
using System.Threading;
using System.Threading.Tasks;
using Utility.QueueableRequest;
using Privenex.Application.Common.Requests;
using Privenex.Application.Requests.Measurement.Queries;
using Privenex.Application.Requests.Methods.Dtos;
using Privenex.Domain.Common;
using Privenex.Domain.Methods;

namespace Privenex.Application.Methods.Queries
{
    /// <summary>
    /// Fetches the camera setup of the open method.
    /// </summary>
    public class GetOpenMethodCameraSetupHandler : IQueueableRequestHandler<GetOpenMethodCameraSetup, MethodCameraSetupDto>
    {
        private readonly IDomainApp _app;

        /// <summary />
        public GetOpenMethodCameraSetupHandler(IDomainApp app)
        {
            _app = app ?? throw new ArgumentNullException(nameof(app));
        }

        /// <summary />
        public Task<MethodCameraSetupDto> Handle(GetOpenMethodCameraSetup request, CancellationToken cancellationToken)
        {
            // checks validity of the request specific fields/properties
            if (!request.TryGetRealtimeMethodIdentity(_app, out var method))
            {
                return Task.FromResult<MethodCameraSetupDto>(null);
            }

            // supports 2D or 3D (hides camera count)
            var result = GetMethodCameraSetupHandler.GetCameraSetupDto(method.CameraSetup);
            return Task.FromResult(result);
        }
    }
}
