/*
 * Handles the queueable add-reference-probe request. It first resolves the target method from the
 * request. It then refuses an offline method whose data storage is set, or a method without a
 * calibration length unit. Otherwise it builds a domain probe from the request DTO and adds it to
 * the method. Each computed value type listed on the DTO becomes a ComputedValueConfig keyed by
 * probe id and type, appended to the method's computed values. Two notifications then announce the
 * changed measured values and probe set.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;

using Privenex.Application.Common.Requests;
using Privenex.Application.Methods.Dtos;
using Privenex.Application.Requests.Measurement.Notifications;
using Privenex.Application.Requests.Methods.Dtos;
using Privenex.Application.Requests.Methods.Notifications;
using Privenex.Domain.Common;
using Privenex.Domain.Methods;
using Privenex.Domain.Methods.Values;
using MediatR;
using Utility.QueueableRequest;
using Utils.Common.Extensions;
using WpfCanvas.ProbeServices;
using static Privenex.Infrastructure.EventNotifier;
using ProbeDomain = Privenex.Domain.Probes.Reference.Probe;

namespace Privenex.Application.Methods.Commands
{
    public class AddReferenceProbeHandler : IQueueableRequestHandler<Application.Requests.Methods.Commands.AddReferenceProbe>, IRequestHandler<Application.Requests.Methods.Commands.AddReferenceProbe>
    {
        public AddReferenceProbeHandler(IDomainApp app, IProbeLayoutService[] layoutServices)
        {
            _app = app ?? throw new ArgumentNullException(nameof(app));
            _layoutServices = layoutServices ?? throw new ArgumentNullException(nameof(layoutServices));
        }

        public Task Handle(Application.Requests.Methods.Commands.AddReferenceProbe request, CancellationToken cancellationToken)
        {
            // When the request resolves to no method, the handler returns a completed task instead
            // of throwing.
            if (!request.TryGetMethodIdentity(_app, out Method method))
            {
                return Task.CompletedTask;
            }

            if (method is OfflineMethod offlineMethod && offlineMethod.DataStorage != null)
            {
                throw new InvalidOperationException("Probe cannot be added when data are computed.");
            }

            // The null-conditional gives null when the method has no calibration, and the check
            // below turns that into an exception. The unit name goes to the assembler together
            // with the 3D flag and the layout services.
            string lengthUnitName = method.MethodConfig.Calibration?.GetLengthUnitName();
            
            if (lengthUnitName == null)
            {
                throw new InvalidOperationException("Calibration should be available in a method that probes are added to.");
            }
            
            ProbeDomain probe = ReferenceProbesAssembler.CreateReferenceProbeFromDto(request.ProbeDto, method.Is3D, lengthUnitName, _layoutServices);

            method.AddProbe(probe);

            IEnumerable<ComputedValueConfig> probeComputedValueConfigs = GetProbeComputedValueConfigs(request.ProbeDto);
            // The existing computed values keep their order and the probe's configs are appended
            // after them. The lazy iterator from GetProbeComputedValueConfigs only runs here,
            // inside ToList.
            method.SetComputedValues(method.ComputedValues.Concat(probeComputedValueConfigs).ToList());

            Log.Info($"New probe '{probe.Id}' [{probe.Type}] added.");

            Publish(new MeasuredValuesUpdatedNotification(method.Id));
            Publish(new ReferenceProbesAddedOrRemovedNotification(method.Id));

            return Task.CompletedTask;
        }

        /// <summary>
        /// This is a lazy iterator. A DTO with two computed value types yields two configs, both
        /// carrying the DTO's probe id, and an empty list yields none.
        /// </summary>
        private static IEnumerable<ComputedValueConfig> GetProbeComputedValueConfigs(ReferenceProbeDto probeDto)
        {
            foreach (var computedValueTypeDto in probeDto.ComputedValueTypes)
            {
                var computedValueType = computedValueTypeDto.ConvertTo<ComputedValueType>();
                var probeValueId = new ProbeValueId(probeDto.Id, computedValueType);
                yield return new ComputedValueConfig(probeValueId);
            }
        }

        private static readonly Utils.Logger.ILogger Log = Utils.Logger.LogManager.GetLogger(typeof(AddReferenceProbeHandler));
        private readonly IDomainApp _app;
        private readonly IProbeLayoutService[] _layoutServices;
    }
}
