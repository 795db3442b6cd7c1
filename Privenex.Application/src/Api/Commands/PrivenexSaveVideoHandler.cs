/*
 * Saves video through the API by passing the request's destination, codec and frame rate to the
 * video-saving logic inherited from its base class.
 */
using System.Threading;
using System.Threading.Tasks;
using Privenex.Application.Devices.Commands;
using Privenex.Application.Measurement.Services;
using Privenex.Application.Requests.Api.Commands;
using Privenex.Domain.Common;
using MediatR;

namespace Privenex.Application.Api.Commands
{
    public class PrivenexSaveVideoHandler
        : RemoteSaveVideoHandlerBase, IApiCommandHandler<PrivenexSaveVideo>
    {
        public PrivenexSaveVideoHandler(IDomainApp app, IAppFilePaths appFilePaths, IRawVideoWriterService videoWriterService) : base(app, appFilePaths, videoWriterService)
        {
        }

        /// <summary>
        /// Sets the base class's HandleOnBackground flag to true for every request that arrives
        /// through this handler.
        /// </summary>
        protected override bool HandleOnBackground => true;

        public Task Handle(PrivenexSaveVideo request, CancellationToken cancellationToken)
        {
            // The API call completes as soon as this base call returns, without waiting on any
            // further work.
            Handle(request.Destination, request.Codec, request.Fps, cancellationToken);
            return Task.CompletedTask;
        }
    }
}
