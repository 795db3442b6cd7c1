/*
 * Detects markers in the current image and snaps the open method's line-detectable probes onto the
 * lines found. It gets the current coordinates mapper and a shape detection service, then asks,
 * for each probe, for world points near that probe's guiding line. Probes with a result are moved
 * with a UI notification, and their ids are returned. Derived handlers call the protected Handle.
 */
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Privenex.Application.Measurement.Commands;
using Privenex.Application.Measurement.Queries;
using Privenex.Application.Methods.Commands;
using Privenex.Application.Methods.Dtos;
using Privenex.Application.Requests.Measurement.Queries;
using Privenex.Domain.Common;
using Privenex.Domain.Methods;
using Privenex.Domain.Probes.Reference;
using Privenex.Domain.Probes.Reference.Common;

namespace Privenex.Application.Api.Queries
{
    public abstract class DetectMarkersHandlerBase
    {
        /// <summary>
        /// The app supplies the open method and is also passed on to the probe-moving command.
        /// </summary>
        private readonly IDomainApp _app;
        private readonly CreateShapeDetectionServiceHandler _createShapeDetectionServiceHandler;
        private readonly GetCurrentCoordinatesMapperHandler _getCurrentCoordinatesMapperHandler;

        protected DetectMarkersHandlerBase(IDomainApp app, CreateShapeDetectionServiceHandler createShapeDetectionServiceHandler, GetCurrentCoordinatesMapperHandler getCurrentCoordinatesMapperHandler)
        {
            _app = app;
            _createShapeDetectionServiceHandler = createShapeDetectionServiceHandler;
            _getCurrentCoordinatesMapperHandler = getCurrentCoordinatesMapperHandler;
        }

        protected async Task<System.Collections.Generic.IList<string>> Handle(CancellationToken ct)
        {
            var method = _app.Method;
            // The list is created before the checks so the early exits below can return an empty
            // list instead of null.
            var adjustedProbeIds = new System.Collections.Generic.List<string>();

            // Only a missing method throws; every other way of finding nothing returns an empty
            // list.
            if (method == null)
                throw new System.InvalidOperationException("Method must be open.");

            var referenceLineDetectableProbes = method.Probes.OfType<ILineDetectable>().ToArray();

            // When no probe can detect lines, the method returns before asking for a mapper or
            // creating the shape detection service.
            if (!referenceLineDetectableProbes.Any())
            {
                return adjustedProbeIds;
            }

            var mapper = await _getCurrentCoordinatesMapperHandler
                .Handle(new GetCurrentCoordinatesMapper(method.Id), ct)
                .ConfigureAwait(false);
            // A null mapper means there is no coordinate mapping to detect with, so no probe is
            // moved and the list stays empty.
            if (mapper == null)
            {
                return adjustedProbeIds;
            }

            // One shape detection service is created and shared by every probe in the loop below.
            var shapeDetectionService = await _createShapeDetectionServiceHandler
                .Handle(new Requests.Methods.Commands.CreateShapeDetectionService(), ct)
                .ConfigureAwait(false);

            foreach (var rldProbe in referenceLineDetectableProbes)
            {
                // Each probe's own detection options are converted to a DTO, so probes can be
                // searched with different settings.
                var detectionOptions = rldProbe.ProbeDetectionOptions.ProbeDetectionOptionsToDto();

                var pointsOpt = shapeDetectionService.FindClosestWorldLinePoints(detectionOptions, mapper, rldProbe.DetectionGuidingLine);
                // A probe with no detected line is skipped and left where it is, and the loop
                // moves on to the next probe.
                if (!pointsOpt.HasValue)
                {
                    continue;
                }

                // The probe is moved and the UI is notified before its id is recorded, so the
                // returned ids match the probes that were actually moved.
                SetProbeValueCommand.MoveLineWithUiNotification(_app, rldProbe.Id, pointsOpt.Value);
                adjustedProbeIds.Add(rldProbe.Id);
            }

            // For example, with three detectable probes where a line is found for only two, those
            // two ids are returned in probe order.
            return adjustedProbeIds;
        }
    }
}
