using System;
using Privenex.Application.Requests.Methods.Queries;
using Privenex.Application.Requests.Methods.Dtos;
using Privenex.Domain;
using Privenex.Domain.Common;
using Privenex.Domain.Methods;
using Privenex.Domain.Probes.Reference.Common;
using MediatR;
using System.Threading;
using System.Threading.Tasks;
using Utility.QueueableRequest;

namespace Privenex.Application.Methods.Queries
{
    /// <summary>
    /// A handler for <see cref="GetAmbientDetectionOptions"/> handling the action.
    /// </summary>
    public class GetAmbientDetectionOptionsHandler : IQueueableRequestHandler<GetAmbientDetectionOptions, AmbientDetectionOptionsDto>
    {
        /// <summary>
        /// A domain application instance.
        /// </summary>
        private readonly IDomainApp _app;

        /// <summary>
        /// A constructor.
        /// </summary>
        /// <param name="app">A domain application.</param>
        public GetAmbientDetectionOptionsHandler(IDomainApp app)
        {
            // Rejects a null application at construction instead of failing at the first request.
            _app = app ?? throw new ArgumentNullException(nameof(app));
        }

        /// <summary>
        /// Returns the ambient detection options of the realtime method.
        /// </summary>
        /// <param name="request">A query.</param>
        /// <param name="cancellationToken">A cancellation token.</param>
        /// <returns>Returns a ambient detection options.</returns>
        public Task<AmbientDetectionOptionsDto> Handle(GetAmbientDetectionOptions request, CancellationToken cancellationToken)
        {
            // Only a realtime method has ambient options, so any other open method, or none,
            // yields null.
            if (!(_app.Method is RealtimeMethod realtimeMethod))
            {
                return Task.FromResult<AmbientDetectionOptionsDto>(null);
            }

            AmbientDetectionOptions ambientDetectionOptions = realtimeMethod.MeasurementConfig.AmbientDetectionOptions;
            // The values are copied into a new DTO, so later changes to the method's options do
            // not reach the caller.
            return Task.FromResult(new AmbientDetectionOptionsDto
            {
                DetectByAmbientLighting = ambientDetectionOptions.DetectByAmbientLighting,
                AmbientDetectionShutterMs = ambientDetectionOptions.AmbientDetectionShutterMs,
            });
        }
    }
}
