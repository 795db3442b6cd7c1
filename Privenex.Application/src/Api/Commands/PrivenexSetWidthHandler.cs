using System;
using System.Threading;
using System.Threading.Tasks;
using Privenex.Application.Requests.Api.Commands;
using Privenex.Application.Measurement.Commands;
using Privenex.Domain.Common;

namespace Privenex.Application.Api.Commands
{
    /// <summary>
    /// Remote width setter. A null ProbeId is passed as a null id list; a given id is wrapped in a
    /// one-element array.
    /// </summary>
    public class PrivenexSetWidthHandler : IApiCommandHandler<PrivenexSetWidth>
    {
        private readonly IDomainApp _app;

        public PrivenexSetWidthHandler(IDomainApp app)
        {
            _app = app ?? throw new ArgumentNullException(nameof(app));
        }

        public Task Handle(PrivenexSetWidth request, CancellationToken cancellationToken)
        {
            var probeIds = request.ProbeId == null ? null : new[] { request.ProbeId };
            SetProbeValueCommand.SetWidthWithUiNotification(_app, probeIds, request.Width);
            return Task.CompletedTask;
        }
    }
}
