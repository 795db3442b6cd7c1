/*
 * Copies probes, tracking settings or both from a stored method into the currently open method.
 * Handle checks that a method is open and, for an offline method, that it holds no computed data.
 * It then loads the source read-only: a realtime method when no record name is given, otherwise an
 * offline record. The request's Mode flags select ImportProbes, ImportGlobalTrackingOptions or
 * both. ImportProbes replaces the destination's probes, keeps only special computed and output
 * values on the destination side, registers probe IDs and resets probes that map outside the
 * image. Each import step publishes notifications.
 */
using System;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Privenex.Application.Requests.Methods.Commands;
using Privenex.Application.Requests.Methods.Dtos;
using Privenex.Application.Requests.Methods.Notifications;
using Privenex.Application.Requests.Measurement.Notifications;
using Privenex.Application.Common.Services;
using Privenex.Domain.Common;
using Privenex.Domain.Methods;
using Privenex.Domain.Repositories;
using Privenex.Domain.Methods.Values;
using Privenex.Domain.Outputs;
using Privenex.Infrastructure;
using Utils.Logger;
using Utility.QueueableRequest;

namespace Privenex.Application.Methods.Commands
{
    public class ImportProbesAndSettingsFromMethodHandler
        : IQueueableRequestHandler<ImportProbesAndSettingsFromMethod>
    {
        private readonly IDomainApp _app;
        private readonly IRealtimeMethodRepository _realtimeMethod2dRepository;
        private readonly IRealtimeMethodRepository _realtimeMethod3dRepository;
        private readonly IOfflineMethodRepository _offlineMethod2dRepository;
        private readonly IOfflineMethodRepository _offlineMethod3dRepository;
        private readonly IProbeIdGeneratorServiceInternal _probeIdGeneratorService;

        public ImportProbesAndSettingsFromMethodHandler(
            IDomainApp app,
            IRealtimeMethod2dRepository realtimeMethod2dRepository,
            IRealtimeMethod3dRepository realtimeMethod3dRepository,
            IOfflineMethod2dRepository offlineMethod2dRepository,
            IOfflineMethod3dRepository offlineMethod3dRepository,
            IProbeIdGeneratorServiceInternal probeIdGeneratorService)
        {
            _app = app;
            _realtimeMethod2dRepository = realtimeMethod2dRepository;
            _realtimeMethod3dRepository = realtimeMethod3dRepository;
            _offlineMethod2dRepository = offlineMethod2dRepository;
            _offlineMethod3dRepository = offlineMethod3dRepository;
            _probeIdGeneratorService = probeIdGeneratorService;
        }

        public Task Handle(ImportProbesAndSettingsFromMethod request, CancellationToken cancellationToken)
        {
            if (_app.Method == null)
            {
                throw new InvalidOperationException("A method must be open.");
            }
            // An offline method whose DataStorage is set already holds computed data, so import is
            // refused for it.
            if (_app.Method is OfflineMethod offlineMethod && offlineMethod.DataStorage != null)
            {
                throw new InvalidOperationException("Cannot import when data are computed.");
            }

            // The source's 2D or 3D kind comes from the request, not from the open method.
            Method sourceMethod = LoadMethod(request.MethodName, request.RecordName, request.Is3D);

            // Mode is a set of flags; when both are set, probes are imported first and tracking
            // options second.
            if (request.Mode.HasFlag(ImportProbesModeDto.Probes))
            {
                ImportProbes(sourceMethod, _app.Method);
            }

            if (request.Mode.HasFlag(ImportProbesModeDto.TrackingOptions))
            {
                ImportGlobalTrackingOptions(sourceMethod, _app.Method);
            }

            if (request.RecordName == null)
            {
                Log.Info($"The probes/settings were imported from realtime method '{request.MethodName}'.");
            }
            else
            {
                Log.Info(
                    $"The probes/settings were imported from offline method '{request.MethodName}' and record '{request.RecordName}'.");
            }

            return Task.CompletedTask;
        }

        /// <summary>
        /// A null recordName means a realtime method named methodName; otherwise the record is read
        /// from that offline method's record repository. Both kinds are loaded read-only.
        /// </summary>
        private Method LoadMethod(string methodName, string recordName, bool is3d)
        {
            if (recordName == null)
            {
                return (is3d ? _realtimeMethod3dRepository : _realtimeMethod2dRepository).LoadAsReadOnly(methodName);
            }

            return (is3d ? _offlineMethod3dRepository : _offlineMethod2dRepository).CreateRecordRepository(methodName)
                .LoadAsReadOnly(recordName);
        }

        private void ImportProbes(Method sourceMethod, Method destinationMethod)
        {
            // Built before any probe is deleted. The result keeps the destination's special values
            // and takes every other value from the source. Example: source values A and B (normal)
            // and S1 (special), with destination values C (normal) and S2 (special), give A, B,
            // S2.
            var globalComputedValues = sourceMethod.ComputedValues.Where(o => !o.Id.IsSpecial).Concat(
                destinationMethod.ComputedValues.Where(o => o.Id.IsSpecial)).ToList();

            // Deletes by always taking the current first probe, so no enumerator stays open over
            // Probes while DeleteProbe changes it.
            while (destinationMethod.Probes.Any())
            {
                string probeId = destinationMethod.Probes.First().Id;
                destinationMethod.DeleteProbe(probeId);
            }

            foreach (var probe in sourceMethod.Probes)
            {
                // The source probes came from a read-only load; PreventSerialization is cleared on
                // each one before it joins the destination.
                probe.PreventSerialization = false;
                destinationMethod.AddProbe(probe);
            }

            // Applies the merged list that was built before the probes were swapped.
            destinationMethod.SetComputedValues(globalComputedValues);

            if (destinationMethod is RealtimeMethod realtimeMethod)
            {
                // A realtime destination drops output values tied to ordinary probes and keeps
                // only those whose ProbeValueId is special.
                var globalOutputValues = realtimeMethod.OutputValues.Where(o => o.ProbeValueId.IsSpecial).ToList();
                realtimeMethod.SetOutputValues(globalOutputValues);
            }

            var ids = destinationMethod.Probes.Select(item => item.Id);
            // Registers the probe IDs with the ID generator after the replacement, so it receives
            // the final probe set.
            _probeIdGeneratorService.SetExistingIds(ids);

            // Uses the same reset as after opening a method: probes that map outside the image are
            // moved, and for 3D the stereo estimate is cleared with them.
            bool probesReset = destinationMethod.AnyProbeMapsOutsideOfImage();
            if (probesReset)
            {
                destinationMethod.ResetProbesPositionIfMappingIsOutOfImage();
                if (destinationMethod.MethodConfig is MethodConfig3D config3D)
                {
                    config3D.StereoEstimateData = null;
                }

                Log.Warn(
                    "One or more probes are mapped outside of image. Their position is reset to center of the first camera image.");
            }

            // The probe's names might have been changed (if there were duplicities). Need to refresh.
            EventNotifier.Publish(new MeasuredValuesUpdatedNotification(destinationMethod.Id));
            // probesReset lets listeners know that positions were changed during the import.
            EventNotifier.Publish(new ReferenceProbesImportedNotification(destinationMethod.Id, probesReset));
        }

        /// <summary>
        /// Copies the source's computation options and, when both methods are 3D, its
        /// correspondence finder options. A null option on the source leaves the destination's own
        /// setting in place. The notification is published even when nothing was copied.
        /// </summary>
        private static void ImportGlobalTrackingOptions(Method sourceMethod, Method destinationMethod)
        {
            if (sourceMethod.MethodConfig.ComputationOptions != null)
            {
                destinationMethod.MethodConfig.SetComputationOptions(sourceMethod.MethodConfig.ComputationOptions);
            }

            if (sourceMethod.MethodConfig is MethodConfig3D sourceConfig3D)
            {
                if (sourceConfig3D.CorrespondenceFinderOptions != null)
                {
                    if (destinationMethod.MethodConfig is MethodConfig3D destinationConfig3D)
                    {
                        destinationConfig3D.SetCorrespondenceFinderOptions(sourceConfig3D.CorrespondenceFinderOptions);
                    }
                }
            }

            EventNotifier.Publish(new MethodComputationOptionsChanged(destinationMethod.Id));
        }

        static readonly ILogger Log = LogManager.GetLogger(typeof(ImportProbesAndSettingsFromMethodHandler));
    }
}
