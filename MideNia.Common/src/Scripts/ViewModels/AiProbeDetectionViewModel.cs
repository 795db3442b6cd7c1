/*
 * Runs a licensed AI script that finds a probe in camera images and adds it to a method as a
 * reference probe. OnActivateAsync loads the shared state: the coordinate mapper, the script
 * document and, for 3D methods, the stereo camera accessor. OnDeactivateAsync clears part of it
 * and disposes the detection service. The detect command runs in a fixed order. It builds the
 * script service lazily, fetches live or recorded images, and maps the detected image line to a
 * world line. Then it asks whether to replace existing probes, adds the new probe and publishes a
 * notification. MethodId and Is3D must be set before activation.
 */
using System;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;
using System.Windows.Input;
using Privenex.Application.Requests.Measurement.Queries;
using Privenex.Application.Requests.Methods.Commands;
using Privenex.Application.Requests.Methods.Dtos;
using Privenex.Application.Requests.Methods.Queries;
using Privenex.Application.Requests.PostProcessMeasurement.Queries;
using Privenex.Application.Requests.PostProcessMeasurement.Services;
using Privenex.Application.Requests.Scripts.Dtos;
using Privenex.Application.Requests.Scripts.Queries;
using Privenex.Application.Requests.Scripts.Services;
using Privenex.Infrastructure;
using MideNia.Common.Measurement.ViewModels;
using MideNia.Common.Scripts.Notifications;
using Privenex.WpfUtils.Tasks;
using GalriNor.Types.Calibration;
using GalriNor.Types.Calibration.Stereo3D;
using GalriNor.Types.Geometry.Lines;
using GalriNor.Types.Grid;
using GalriNor.Types.Utilities;
using MediatR;
using Prism.Commands;
using Prism.Mvvm;
using Sentinel.Licensing;
using Utils.Logger;
using Utils.Wpf.Ui.Dialogs;
using Privenex.Application.Requests.Cameras.Queries;
using MideNia.Common.Resources;

namespace MideNia.Common.Scripts.ViewModels
{
    /// <summary>
    /// Uses AI script to detect probes.
    /// </summary>
    public class AiProbeDetectionViewModel : BindableBase, IAiProbeDetectionViewModel
    {
        private static readonly ILogger Log = LogManager.GetLogger(typeof(AiProbeDetectionViewModel));

        private readonly IMediator _mediator;
        private readonly IDialogService _dialogService;
        private readonly IReferenceProbeDtoFactory _probeFactory;
        private readonly IRecordedImagesProvider _recordedImagesProvider;
        private readonly ILicenseManager _licenseManager;

        private GenericScriptDocumentDto _scriptDocument;
        private IDisplayCoordinatesMapper _coordinatesMapper;
        private IStereoCameraAccessor _stereoCameraAccessor;

        private IProbeDetectionService _probeDetectionService;
        private bool _isActivated;
        private string _methodId;
        private bool _is3D;
        private bool _isScriptAvailable;
        private bool _isDetectingProbe;
        private bool _detectsOnRecordedImages;

        public AiProbeDetectionViewModel(IMediator mediator,
            IDialogService dialogService,
            IReferenceProbeDtoFactory referenceProbeFactory,
            IRecordedImagesProvider recordedImagesProvider,
            ILicenseManager licenseManager)
        {
            _mediator = mediator ?? throw new ArgumentNullException(nameof(mediator));
            _dialogService = dialogService ?? throw new ArgumentNullException(nameof(dialogService));
            _probeFactory = referenceProbeFactory ?? throw new ArgumentNullException(nameof(referenceProbeFactory));
            _recordedImagesProvider = recordedImagesProvider ?? throw new ArgumentNullException(nameof(recordedImagesProvider));
            _licenseManager = licenseManager ?? throw new ArgumentNullException(nameof(licenseManager));

            // The command can run only while a script is available and the view model is
            // activated; ObservesProperty re-evaluates CanExecute whenever either of those
            // properties changes.
            TryDetectProbeCommand =
                new DelegateCommand(() => TryDetectProbeAsync().WithLogger(Log, dialogService),
                        () => IsScriptAvailable && IsActivated)
                    .ObservesProperty(() => IsScriptAvailable)
                    .ObservesProperty(() => IsActivated);
        }

        public bool IsActivated
        {
            get => _isActivated;
            set => SetProperty(ref _isActivated, value);
        }

        public string MethodId
        {
            get => _methodId;
            set => SetProperty(ref _methodId, value);
        }

        public bool Is3D
        {
            get => _is3D;
            set => SetProperty(ref _is3D, value);
        }

        public bool DetectsOnRecordedImages
        {
            get => _detectsOnRecordedImages;
            set => SetProperty(ref _detectsOnRecordedImages, value);
        }

        /// <summary>
        /// Set only by activation and deactivation. It is true only after the license check passes,
        /// a mapper is found and a script document is loaded.
        /// </summary>
        public bool IsScriptAvailable
        {
            get => _isScriptAvailable;
            private set => SetProperty(ref _isScriptAvailable, value);
        }

        /// <summary>
        /// Guards against overlapping detections: TryDetectProbeAsync returns at once while this is
        /// true and resets it in its finally block.
        /// </summary>
        public bool IsDetectingProbe
        {
            get => _isDetectingProbe;
            set => SetProperty(ref _isDetectingProbe, value);
        }
        public ICommand TryDetectProbeCommand { get; }
        public async Task OnActivateAsync()
        {
            // Without the AI feature the command stays disabled, and the mapper and script are not
            // loaded.
            if (!_licenseManager.IsFeatureAvailable(Feature.Ai))
            {
                IsScriptAvailable = false;
                return;
            }
            _coordinatesMapper = await _mediator.Send(new GetCurrentCoordinatesMapper(MethodId)).ConfigureAwait(true);

            // With no mapper, IsScriptAvailable keeps its previous value. TryDetectProbeAsync
            // still refuses to run, because it checks the mapper.
            if (_coordinatesMapper is null)
                return;
            // Is3D is set on the view model separately from the mapper, so a mismatch here means
            // the two describe different methods.
            if (_coordinatesMapper.Is3D != Is3D)
                throw new InvalidOperationException("Logic error - the coordinate mapper does not match the associated method.");

            _scriptDocument = await _mediator.Send(new GetProbeDetectionScript()).ConfigureAwait(true);
            IsScriptAvailable = _scriptDocument is not null;

            if (!IsScriptAvailable)
                return;

            // The stereo accessor is only needed to pick camera ids and indices in GetImagesAsync.
            // For 2D, those fall back to empty collections.
            if (Is3D)
                _stereoCameraAccessor = await _mediator.Send(new CreateStereoCameraAccessorForMethod(MethodId))
                    .ConfigureAwait(true);
        }

        /// <summary>
        /// The detection service is disposed here, and the next detection creates it again through
        /// the ??= assignment.
        /// </summary>
        public Task OnDeactivateAsync()
        {
            IsScriptAvailable = false;
            _coordinatesMapper = null;

            (_probeDetectionService as IDisposable)?.Dispose();
            _probeDetectionService = null;
            return Task.CompletedTask;
        }

        private async Task TryDetectProbeAsync()
        {
            // Besides the reentry guard, this rejects calls made before activation found a mapper.
            // GetWorldLine cannot map points without it.
            if (!IsActivated || _coordinatesMapper is null || IsDetectingProbe)
                return;
            if (MethodId is null)
                return;
            
            try
            {
                IsDetectingProbe = true;

                // Get the script code first.
                _probeDetectionService ??= await GetProbeDetectionService().ConfigureAwait(true);

                // Exit if failed to setup script.
                if (_probeDetectionService is null)
                    return;

                // The image list is disposed when the method exits, after the detection has used
                // it.
                using var images = await GetImagesAsync(MethodId).ConfigureAwait(true);

                if (images is null)
                    return;

                // A null result means the script found no probe; this is logged and is not treated
                // as an error.
                var detectedProbe = _probeDetectionService.TryDetectProbe(images);

                if (detectedProbe is null)
                {
                    Log.Info("No probe detected.");
                    return;
                }

                Log.Info($"Probe of '{detectedProbe.Type}' type detected with score={detectedProbe.PredictedScore}.");

                // The cast gives the switch arms the common type ReferenceProbeDto. Probe types
                // other than Line and ExtremeLine throw. That exception passes out of this method
                // after the finally block resets IsDetectingProbe.
                var referenceProbeDto = detectedProbe.Type switch
                {
                    ProbeTypeDto.Line => (ReferenceProbeDto)GetReferenceLine((ScriptLineProbeDto)detectedProbe),
                    ProbeTypeDto.ExtremeLine => GetReferenceExtremeLine((ScriptExtremeLineDto)detectedProbe),
                    _ => throw new NotSupportedException($"Probe of '{detectedProbe.Type}' type is not supported.")
                };

                // If the detected probe cannot be used further on, exit.
                if (referenceProbeDto is null)
                {
                    Log.Info("A probe is detected but cannot be added because mapping to world failed probably.");
                    return;
                }

                // Add reference probe to the method.
                var existingReferenceProbes = await _mediator.Send(new GetMethodReferenceProbes(MethodId)).ConfigureAwait(true);

                var removeExistingProbes = false;

                // Ask to replace the existing probe(s) with the new one.
                if (existingReferenceProbes is not null && existingReferenceProbes.GetAll().Any())
                {
                    // The question is shown only when the method already has at least one
                    // reference probe. Otherwise removeExistingProbes stays false.
                    var result = await _dialogService.ShowQuestion(Strings.NewProbeDetectedRemoveExistingProbes,
                        Strings.NewProbeDetectedRemoveExistingProbesMsg).ConfigureAwait(true);
                    removeExistingProbes = result.IsAffirmative();
                }

                try
                {
                    // The probe is added before the notification is published. The removal choice
                    // is only passed on in the notification, and this class does not remove any
                    // probes itself.
                    await _mediator.Send(new AddReferenceProbe(MethodId, referenceProbeDto)).ConfigureAwait(true);
                    EventNotifier.Publish(new NewProbeDetectedNotification(referenceProbeDto, removeExistingProbes));
                }
                catch (Exception e)
                {
                    // A failed add is logged as a warning and not rethrown, so no notification is
                    // published for that probe.
                    Log.Warn($"Cannot add new reference probe '{referenceProbeDto.Id}'.", e);
                }
            }
            finally
            {
                IsDetectingProbe = false;
            }
        }

        /// <summary>
        /// Returns either the latest live images or the recorded images for the method's reference
        /// frame, depending on DetectsOnRecordedImages.
        /// </summary>
        private async Task<DisposableList<CameraImageB>> GetImagesAsync(string methodId)
        {
            // Camera ids are filled only for 3D methods with a stereo accessor; for 2D an empty
            // array is passed.
            var cameraIds = Is3D && _stereoCameraAccessor is not null
                ? _stereoCameraAccessor.GetCameraIds(true).ToArray()
                : Array.Empty<string>();

            if (!DetectsOnRecordedImages)
            {
                return await _mediator.Send(new GetLastCameraImages(true, cameraIds))
                    .ConfigureAwait(true);
            }

            // In recorded mode, the stereo camera ids are turned into camera indices. Without a
            // stereo accessor, an empty collection is passed to the images provider.
            var cameraIdx = Is3D && _stereoCameraAccessor is not null
                ? _stereoCameraAccessor.GetCameraIndices(cameraIds)
                : new();

            // The computation range supplies ReferenceIndex, which selects the recorded frame that
            // is used for detection.
            var computationRange = await _mediator.Send(new GetComputationRange(methodId)).ConfigureAwait(true);

            return await _recordedImagesProvider.GetRecordedImages(methodId,
                    computationRange.ReferenceIndex, cameraIdx.ToList());
        }

        private ReferenceLineProbeDto GetReferenceLine(ScriptLineProbeDto lineDto)
        {
            var worldLine = GetWorldLine(lineDto);

            if (worldLine is null)
                return null;

            var referenceProbeDto = _probeFactory.Create<ReferenceLineProbeDto>(Is3D);
            referenceProbeDto.Line = worldLine.Value;
            // L0 is the full world length of the line, converted to decimal. A line from (0,0,0)
            // to (3,4,0) gives L0 = 5.
            referenceProbeDto.L0 = (decimal)worldLine.Value.Length;
            return referenceProbeDto;
        }

        private ReferenceExtremeLineProbeDto GetReferenceExtremeLine(ScriptExtremeLineDto extremeLine)
        {
            var worldLine = GetWorldLine(extremeLine);

            if (worldLine is null)
                return null;
            var referenceProbeDto = _probeFactory.Create<ReferenceExtremeLineProbeDto>(Is3D);

            referenceProbeDto.DirectionLine = worldLine.Value;
            referenceProbeDto.L0 = (decimal)(worldLine.Value.Length / 3.0);
            return referenceProbeDto;
        }

        /// <summary>
        /// Returns null when there is no mapper, when either endpoint cannot be mapped to world,
        /// when the world points cannot be mapped back to the image, or when the line is too short.
        /// </summary>
        private Line3D? GetWorldLine(ScriptLineProbeBaseDto lineDto)
        {
            if (_coordinatesMapper is null)
                return null;
            // Item1 of each mapped result is the world point that is used below.
            var worldPointStart = _coordinatesMapper.SingleImageToWorld(lineDto.StartPt);
            var worldPointEnd = _coordinatesMapper.SingleImageToWorld(lineDto.EndPt);

            // Exit if mapping to world failed.
            if (worldPointStart is null || worldPointEnd is null)
                return null;

            // Map back to camera(s) coordinates.
            var cameraPointStart = _coordinatesMapper.WorldToSingleImage(worldPointStart.Value.Item1);
            // The back-projected points are used only as a check that the round trip succeeds;
            // their values are discarded.
            var cameraPointEnd = _coordinatesMapper.WorldToSingleImage(worldPointEnd.Value.Item1);

            // If this fails, the result may be incorrect, exit.
            if (cameraPointStart is null || cameraPointEnd is null)
                return null;

            // Creates temporary line only to compute the line length.
            var line = new Line3D(worldPointStart.Value.Item1, worldPointEnd.Value.Item1);

            // Exit if the line is too short.
            const double tolerance = 1e-3;
            
            // Lines of length 0.001 world units or less are rejected, so a detection where both
            // endpoints map to almost the same world point yields no probe.
            if (line.Length <= tolerance)
                return null;

            return line;
        }

        private async Task<IProbeDetectionService> GetProbeDetectionService()
        {
            try
            {
                // Task.Run moves fetching the scripting service and running the script off the
                // calling thread. The continuation after the await still returns to the captured
                // context.
                return await Task.Run(async () =>
                {
                    var scriptingService = await _mediator.Send(new GetScriptingService()).ConfigureAwait(true);
                    return await scriptingService.RunAsync<IProbeDetectionService>(_scriptDocument).ConfigureAwait(true);
                });
            }
            catch (Exception e)
            {
                // The inner exception's message is preferred over the outer one's, and it is
                // appended to the dialog text after a blank line.
                var scriptErrorMsg = e.InnerException?.Message ?? e.Message;
                await _dialogService.ShowInfo(Strings.FailedToRunScript, $"{Strings.FailedToRunScriptMsg}{Environment.NewLine}{Environment.NewLine}{scriptErrorMsg}").ConfigureAwait(true);
                Log.Error("Failed to run probe detection script.", e);
                return null;
            }
        }
    }
}
