/*
 * Applies a reference update from the request to a method that is not measuring. Unless only
 * positions are requested, it replaces the computation options and, if given, the 3D
 * correspondence finder options. It then updates each reference probe whose ID the method knows,
 * and logs a warning and skips any unknown ID. When the request's coordinates mapper also exposes
 * stereo estimates and the method uses a Regular-mode 3D config, the estimates are pruned against
 * the primary camera regions and stored in that config. All work is synchronous and the returned
 * task is already complete.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using GalriNor.Calibration;
using Privenex.Domain.Common;
using Privenex.Domain.Methods;
using Privenex.Domain.Methods.Values;
using Privenex.Domain.Probes.Services;
using Utils.Logger;
using Privenex.Domain.Repositories;
using Privenex.Application.Requests.Measurement.Commands;
using Privenex.Application.Common.Requests;
using Privenex.Application.Methods.Dtos;
using Privenex.Application.Common.Services;
using Utility.QueueableRequest;
using Privenex.Infrastructure;
using Privenex.Application.Measurement.Dtos;
using GalriNor.Tracking.Search.Stereo;
using Privenex.Domain.Probes.Reference;
using Privenex.Application.Requests.Methods.Dtos;
using Privenex.Application.Requests.Measurement.Notifications;
using Privenex.Application.Requests.Methods.Notifications;

namespace Privenex.Application.Measurement.Commands
{
    /// <summary>
    /// Handler for <see cref="UpdateMethodReference"/>.
    /// </summary>
    public class UpdateMethodReferenceHandler : IQueueableRequestHandler<UpdateMethodReference>
    {
        private static readonly ILogger Log = LogManager.GetLogger(typeof(UpdateMethodReferenceHandler));
        private readonly IDomainApp _app;

        public UpdateMethodReferenceHandler(IDomainApp app)
        {
            _app = app ?? throw new ArgumentNullException("app");
        }

        /// <inheritdoc/>
        public Task Handle(UpdateMethodReference request, CancellationToken cancellationToken)
        {
            Method m;
            // A method identity that cannot be resolved ends the request silently, with no error.
            if (!request.TryGetMethodIdentity(_app, out m))
            {
                return Task.CompletedTask;
            }

            // This check comes after the method lookup, so an unresolved method returns before a
            // running computation can cause an exception.
            if (_app.MethodComputer != null)
            {
                throw new InvalidOperationException("Cannot modify method whilst measurement is running.");
            }

            ReferenceProbesDto probesDto = request.ReferenceProbes;

            // OnlyPosition skips both option blocks. The same flag is also passed to the probe
            // updater.
            if (!request.OnlyPosition)
            {
                m.MethodConfig.SetComputationOptions(OptionsAssembler.GlobalComputationOptionsDtoToDomain(request.MethodComputationOptions));

                // Finder options sent for a non-3D method raise an error. Null finder options
                // leave the current ones in place.
                if (request.CorrespondenceFinderOptions != null)
                {
                    MethodConfig3D cfg3D = m.MethodConfig as MethodConfig3D;

                    if (cfg3D == null)
                    {
                        throw new InvalidOperationException("3D method config must be available.");
                    }

                    cfg3D.SetCorrespondenceFinderOptions(OptionsAssembler.CorrespondenceFinderOptionsDtoToDomain(
                        request.CorrespondenceFinderOptions));
                }
            }
            
            // A set of the method's probe IDs gives constant-time lookups. For example, with
            // method IDs {A,B} and DTO probes {A,C}, A is updated and C only produces a warning.
            var knownProbeIds = new HashSet<string>(m.Probes.Select(probe => probe.Id));

            foreach(ReferenceProbeDto probe in probesDto.GetAll())
            {
                if (!knownProbeIds.Contains(probe.Id))
                {
                    Log.Warn("Reference probe '" + probe.Id + "' is not updated, because it does not exist in method '" + m.Id +
                        "'.");
                    continue;
                }

                ReferenceProbesUpdater.UpdateDomainProbeFromDtoById(m.Probes, probe, request.OnlyPosition,
                    request.CoordinatesMapper);
            }

            // stereo estimates must be updated manually
            var estimatesInternal = request.CoordinatesMapper as IDisplayCoordinatesMapperWithOptions3DInternal;

            // If the mapper lacks the internal 3D interface, or the method is not 3D, the stored
            // stereo estimates stay untouched.
            if (estimatesInternal != null)
            {
                // update stereo estimates
                MethodConfig3D cfg3D = m.MethodConfig as MethodConfig3D;

                // Only Regular correspondence finding refreshes the stored estimates. Other modes
                // skip the update without an error.
                if (cfg3D != null && cfg3D.CorrespondenceFindingMode == CorrespondenceFindingMode.Regular)
                {
                    if (cfg3D.CorrespondenceFinderOptions == null)
                    {
                        throw new InvalidOperationException("CorrespondenceFinderOptions must be specified for 3D.");
                    }

                    var estCandidatesFlat = estimatesInternal.GetStereoEstimatesInternal();

                    List<GalriNor.Types.Geometry.Rectangle2I> roiPrimary;
                    List<GalriNor.Types.Geometry.Rectangle2I> roiSecondary;
                    cfg3D.ExtractCameraPairRoIs(m.ImageSetup, out roiPrimary, out roiSecondary);

                    // Pruning uses the primary camera regions and the matcher template side from
                    // the finder options.
                    var estimatesPruned = EstimatesPruningService.Prune(
                        estCandidatesFlat, roiPrimary, cfg3D.CorrespondenceFinderOptions.MatcherOptions.TemplateSide);

                    // A new StereoEstimateData replaces the previous one; the old estimates are
                    // not merged in.
                    cfg3D.StereoEstimateData = new StereoEstimateData(estimatesPruned);
                }
            }

            // Nothing is awaited, so every exception above is thrown synchronously from Handle
            // rather than through the task.
            return Task.CompletedTask;
        }
    }
}
