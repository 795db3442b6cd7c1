using System;
using Privenex.Application.Requests.Methods.Commands;
using Privenex.Application.Requests.Methods.Notifications;
using Privenex.Domain;
using Privenex.Domain.Common;
using Privenex.Domain.Methods;
using Privenex.Infrastructure;
using MediatR;
using System.Threading;
using System.Threading.Tasks;
using Utility.QueueableRequest;

namespace Privenex.Application.Methods.Commands
{
    /// <summary>
    /// A handler <see cref="SetAmbientDetectionOptions"/> handling the request of the measurer application.
    /// </summary>
    public class SetAmbientDetectionOptionsHandler : IQueueableRequestHandler<SetAmbientDetectionOptions>
    {
        /// <summary>
        /// A domain application instance.
        /// </summary>
        private readonly IDomainApp _app;

        /// <summary>
        /// A constructor.
        /// </summary>
        /// <param name="app">A domain application.</param>
        public SetAmbientDetectionOptionsHandler(IDomainApp app)
        {
            // Rejects a null application at construction instead of failing at the first request.
            _app = app ?? throw new ArgumentNullException(nameof(app));
        }

        /// <summary>
        /// Changes the realtime method meter mean from ambient influence option.
        /// </summary>
        /// <param name="request">A request</param>
        /// <param name="cancellationToken">A cancellation token</param>
        /// <returns>A void task.</returns>
        public Task Handle(SetAmbientDetectionOptions request, CancellationToken cancellationToken)
        {
            // Setting the options requires an open realtime method, unlike the getter, which
            // returns null.
            if (!(_app.Method is RealtimeMethod realtimeMethod))
            {
                throw new InvalidOperationException("Realtime method must be open.");
            }

            // The existing options object is changed in place, so every holder of it sees the new
            // values.
            var ambientDetectionOptions = realtimeMethod.MeasurementConfig.AmbientDetectionOptions;
            ambientDetectionOptions.DetectByAmbientLighting = request.AmbientDetectionOptions.DetectByAmbientLighting;
            ambientDetectionOptions.AmbientDetectionShutterMs = request.AmbientDetectionOptions.AmbientDetectionShutterMs;
            // Only the detection flag is published; a change of shutter time alone still
            // publishes, but listeners do not receive the shutter value.
            EventNotifier.Publish(new AmbientDetectionOptionsChanged(ambientDetectionOptions.DetectByAmbientLighting));
            return Task.CompletedTask;
        }
    }
}
