/*
 * Edits one reference probe of a method that is not measuring, then announces the change. The
 * handler builds a coordinates mapper for the method and passes it, with the DTO, to the shared
 * probe updater. It publishes a measured-values update when the alias changed, and in every case
 * publishes a probes-changed notification naming that single probe.
 */
using System;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Privenex.Domain.Common;
using Privenex.Domain.Cameras;
using Privenex.Domain.Computation;
using GalriNor.Calibration;
using Privenex.Domain.Methods;
using Privenex.Application.Requests.Measurement.Commands;
using Privenex.Application.Common.Requests;
using Privenex.Application.Common.Services;
using Utility.QueueableRequest;
using Privenex.Application.Measurement.Dtos;
using Privenex.Infrastructure;
using Privenex.Application.Requests.Measurement.Notifications;
using Privenex.Application.Requests.Methods.Notifications;

namespace Privenex.Application.Measurement.Commands
{
    /// <summary>
    /// Handler for <see cref="UpdateReferenceProbe"/>.
    /// </summary>
    public class UpdateReferenceProbeHandler : IQueueableRequestHandler<UpdateReferenceProbe>
    {
        private readonly IDomainApp _app;
        private readonly IDisplayCoordinatesMapperFactory _mapperFactory;

        public UpdateReferenceProbeHandler(IDomainApp app, IDisplayCoordinatesMapperFactory mapperFactory)
        {
            _app = app ?? throw new ArgumentNullException("app");
            _mapperFactory = mapperFactory ?? throw new ArgumentNullException("mapperFactory");
        }

        /// <inheritdoc/>
        public Task Handle(UpdateReferenceProbe request, CancellationToken cancellationToken)
        {
            Method m;
            // An unresolved method identity returns a completed task without changing anything.
            if (!request.TryGetMethodIdentity(_app, out m))
            {
                return Task.CompletedTask;
            }

            if (_app.MethodComputer != null)
            {
                throw new InvalidOperationException("Cannot move probes when measurement is running.");
            }

            // The alias is compared before the update, since afterwards the domain probe may
            // already hold the new alias. Single throws if zero or several probes have the DTO's
            // ID, and it does so before anything is changed.
            bool aliasModified = m.Probes.Single(probe => probe.Id == request.ReferenceProbeDto.Id).Alias != request.ReferenceProbeDto.Alias;

            // The mapper comes from the factory for this method, not from the request.
            var coordMapper = _mapperFactory.Create(m);

            ReferenceProbesUpdater.UpdateDomainProbeFromDtoById(m.Probes, request.ReferenceProbeDto, request.OnlyPosition,
                coordMapper);

            // Only an alias change triggers the measured-values notification. For example,
            // renaming probe P1 to Top publishes it, while only moving P1 does not.
            if (aliasModified)
            {
                EventNotifier.Publish(new MeasuredValuesUpdatedNotification(m.Id));
            }

            // no need to call m.SetDirty(DirtinessTrackableProperty.ReferenceProbes)
            // - EventAggregator is used instead, DirtinessTrackable mechanism is leftover from MVVM
            EventNotifier.Publish(new ReferenceProbesChangedNotification(m.Id)
            {
                ProbeIds =
                {
                    request.ReferenceProbeDto.Id
                }
            });

            return Task.CompletedTask;
        }
    }
}
