/*
 * Handles the queueable delete-reference-probe request. After resolving the method, it refuses an
 * offline method whose data storage is set. It then drops every non-custom computed value tied to
 * the probe id and, on realtime methods, every output value tied to it. Finally it deletes the
 * probe and removes its id from the id generator. Measured values are republished only when a
 * computed value was actually removed, while the probe-set notification follows every completed
 * deletion.
 */
using System;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;

using Privenex.Application.Common.Requests;
using Privenex.Application.Common.Services;
using Privenex.Application.Requests.Measurement.Notifications;
using Privenex.Application.Requests.Methods.Notifications;
using Privenex.Domain.Common;
using Privenex.Domain.Methods;
using MediatR;
using Utility.QueueableRequest;
using static Privenex.Infrastructure.EventNotifier;

namespace Privenex.Application.Methods.Commands
{
    public class DeleteReferenceProbeHandler : IQueueableRequestHandler<Application.Requests.Methods.Commands.DeleteReferenceProbe>, IRequestHandler<Application.Requests.Methods.Commands.DeleteReferenceProbe>
    {
        public DeleteReferenceProbeHandler(IDomainApp app, IProbeIdGeneratorServiceInternal probeIdGeneratorService)
        {
            _app = app ?? throw new ArgumentNullException(nameof(app));
            _probeIdGeneratorService = probeIdGeneratorService ?? throw new ArgumentNullException(nameof(probeIdGeneratorService));
        }

        public Task Handle(Application.Requests.Methods.Commands.DeleteReferenceProbe request, CancellationToken cancellationToken)
        {
            if (!request.TryGetMethodIdentity(_app, out Method method))
            {
                return Task.CompletedTask;
            }

            if (method is OfflineMethod offlineMethod && offlineMethod.DataStorage != null)
            {
                throw new InvalidOperationException("Probe cannot be deleted when data are computed.");
            }

            // Custom values are kept whatever their probe id, so only non-custom values for this
            // probe are filtered out. Comparing counts shows whether anything went: five values
            // with two for this probe leave three, so the flag is true.
            var newComputedValues = method.ComputedValues.Where(o => o.Id.IsCustomValue || o.Id.ProbeId != request.ProbeId).ToList();
            bool areComputedValuesDeleted = newComputedValues.Count != method.ComputedValues.Count;

            if (areComputedValuesDeleted)
            {
                // The computed values are replaced only when something was removed; otherwise the
                // method's list is left as it was.
                method.SetComputedValues(newComputedValues);
            }

            if (method is RealtimeMethod realtimeMethod)
            {
                // Output values are filtered by probe id alone, with no exception for custom
                // values. The list is replaced even when nothing matched.
                var newOutputValues = realtimeMethod.OutputValues.Where(o => o.ProbeValueId.ProbeId != request.ProbeId).ToList();
                realtimeMethod.SetOutputValues(newOutputValues);
            }

            method.DeleteProbe(request.ProbeId);
            // The id is removed from the generator only after the method has dropped the probe and
            // the values that depended on it.
            _probeIdGeneratorService.RemoveId(request.ProbeId);

            Log.Info($"Probe '{request.ProbeId}' has been deleted.");

            if (areComputedValuesDeleted)
            {   // At least one computed value has been deleted => force new measurement cycle
                Publish(new MeasuredValuesUpdatedNotification(method.Id));
            }

            Publish(new ReferenceProbesAddedOrRemovedNotification(method.Id));

            return Task.CompletedTask;
        }

        private static readonly Utils.Logger.ILogger Log = Utils.Logger.LogManager.GetLogger(typeof(DeleteReferenceProbeHandler));
        private readonly IDomainApp _app;
        private readonly IProbeIdGeneratorServiceInternal _probeIdGeneratorService;
    }
}
