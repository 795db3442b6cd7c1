/*
 * Builds the three kinds of method computer, realtime, offline and imported results, from a method
 * and the services injected once at construction. Each path reads the method's computed value
 * types and recorded input file path, and loads general settings, falling back to a new
 * GeneralSettings when none load, to decide whether value history is stored. The realtime and
 * offline paths first require a calibration and await a custom values provider built from its
 * camera models and working distances. The realtime path also builds per-value averaging, tare and
 * threshold tables and may start a test on the He controller. Most providers and exporters are
 * handed over as factory delegates, so the computer creates them when it needs them.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using Privenex.Domain.Cameras;
using Privenex.Domain.Common;
using Privenex.Domain.Computation.Transformers;
using Privenex.Domain.Devices;
using Privenex.Domain.Inputs;
using Privenex.Domain.Methods;
using Privenex.Domain.Methods.ValueConverters;
using Privenex.Domain.Methods.Values;
using Privenex.Domain.Outputs;
using Privenex.Domain.Probes;
using Privenex.Domain.Probes.ComputedReference;
using Privenex.Domain.Probes.Services;
using Privenex.Domain.Repositories;
using Privenex.Domain.Scripts;
using Privenex.Domain.Settings;

namespace Privenex.Domain.Computation
{
    internal class MethodComputerFactory : IMethodComputerFactory
    {
        /// <summary>
        /// Every dependency is required; the constructor throws ArgumentNullException for any null
        /// one.
        /// </summary>
        private readonly IAppFilePaths _appFilePaths;
        private readonly IInputValuesProviderFactory _inputValuesProviderFactory;
        private readonly IRecordedCustomValuesProviderFactory _recordedCustomValuesProviderFactory;
        private readonly IValueSenderFactory _valueSenderFactory;
        private readonly Outputs.Exporters.IExporterFactory _exporterFactory;
        private readonly IComputedReferenceProbeFactory _computedReferenceProbeFactory;
        private readonly ITrackedProbeFactory _trackedProbeFactory;
        private readonly ICustomValuesProviderFactory _customValuesProviderFactory;
        private readonly ISpecimenAiDetector _specimenAiDetector;
        private readonly IFixedDisplayCoordinatesMapperFactory _fixedDisplayCoordinatesMapperFactory;
        private readonly IHeControllerDevice _heControllerDevice;
        private readonly ISettingsRepository<GeneralSettings> _settingsRepository;

        public MethodComputerFactory(
            IAppFilePaths appFilePaths,
            IInputValuesProviderFactory inputValuesProviderFactory,
            IRecordedCustomValuesProviderFactory recordedCustomValuesProviderFactory,
            IValueSenderFactory valueSenderFactory,
            Outputs.Exporters.IExporterFactory exporterFactory,
            IComputedReferenceProbeFactory computedReferenceProbeFactory,
            ITrackedProbeFactory trackedProbeFactory,
            ICustomValuesProviderFactory customValuesProviderFactory,
            ISpecimenAiDetector specimenAiDetector,
            IFixedDisplayCoordinatesMapperFactory fixedDisplayCoordinatesMapperFactory,
            IHeControllerDevice heControllerDevice,
            ISettingsRepository<GeneralSettings> settingsRepository)
        {
            _appFilePaths = appFilePaths ?? throw new ArgumentNullException(nameof(appFilePaths));
            _inputValuesProviderFactory = inputValuesProviderFactory ?? throw new ArgumentNullException(nameof(inputValuesProviderFactory));
            _recordedCustomValuesProviderFactory = recordedCustomValuesProviderFactory ??
                                                   throw new ArgumentNullException(
                                                       nameof(recordedCustomValuesProviderFactory));
            _valueSenderFactory = valueSenderFactory ?? throw new ArgumentNullException(nameof(valueSenderFactory));
            _exporterFactory = exporterFactory ?? throw new ArgumentNullException(nameof(exporterFactory));
            _computedReferenceProbeFactory =
                computedReferenceProbeFactory ?? throw new ArgumentNullException(nameof(computedReferenceProbeFactory));
            _trackedProbeFactory = trackedProbeFactory ?? throw new ArgumentNullException(nameof(trackedProbeFactory));
            _customValuesProviderFactory =
                customValuesProviderFactory ?? throw new ArgumentNullException(nameof(customValuesProviderFactory));
            _specimenAiDetector = specimenAiDetector ?? throw new ArgumentNullException(nameof(specimenAiDetector));
            _fixedDisplayCoordinatesMapperFactory = fixedDisplayCoordinatesMapperFactory ??
                                                    throw new ArgumentNullException(nameof(fixedDisplayCoordinatesMapperFactory));
            _heControllerDevice = heControllerDevice ?? throw new ArgumentNullException(nameof(heControllerDevice));
            _settingsRepository = settingsRepository ?? throw new ArgumentNullException(nameof(settingsRepository));
        }

        public async Task<IMethodComputer> CreateRealtime(
            IMultiImageSourceExt multiImageSource,
            RealtimeMethod method,
            Action? onStarted,
            Action? onReferenceSet,
            Action<Exception> onStopped,
            MeasurementMode mode)
        {
            // Only the computed value configs whose Id is an input; they configure the input
            // provider created later by the delegate.
            var inputValueConfigs = method.ComputedValues.Where(item => item.Id.IsInput).ToList();
            var inputValueTypes = method.GetComputedInputValueTypes();
            var inputValuesFilePath = method.GetRecordedInputValuesFilePath(_appFilePaths);

            var customValueTypes = method.GetComputedCustomValueTypes();

            var calibration = method.MethodConfig.Calibration;
            // A method without calibration cannot be computed; this throws before any provider is
            // built or the controller is started.
            if (calibration == null)
            {
                throw new ArgumentNullException(nameof(method.MethodConfig.Calibration));
            }

            var cameraModels = calibration.GetCameraModels();
            var calibrationInfo = calibration.GetCalibrationInfo();

            // The distance to the measuring plane is a decimal on the config and is converted to
            // double for the provider.
            var customValuesProvider =
                await _customValuesProviderFactory.Create(
                        customValueTypes,
                        cameraModels,
                        calibrationInfo.WorkingDistances,
                        (double)method.MethodConfig.DistanceToMeasuringPlane)
                    .ConfigureAwait(false);

            var calculatedValueTypes = method.GetComputedValueTypes();
            // Every computed value type gets an averaging window in seconds, 0 when ComputedValues
            // has no config for it; SingleOrDefault throws if two configs share the same Id.
            var defaultAverageSeconds = calculatedValueTypes
                .ToDictionary(
                    val => val,
                    val => (double)(method.ComputedValues
                        .SingleOrDefault(cfg => cfg.Id == val)
                        ?.AveragingSec ?? decimal.Zero));
            // Input values and values with no config get (0.0, false); the All check runs first
            // because Single would throw when no config matches.
            var defaultTare = calculatedValueTypes
                .ToDictionary(
                    val => val,
                    val => val.IsInput || method.ComputedValues.All(cfg => cfg.Id != val)
                        ? (0.0, false)
                        : method.ComputedValues.Single(cfg => cfg.Id == val).TareConfig);
            // A value without threshold config gets 0.0 with condition None.
            var defaultThreshold = calculatedValueTypes
                .ToDictionary(
                    val => val,
                    val => method.ComputedValues
                               .SingleOrDefault(cfg => cfg.Id == val)?.ThresholdConfig
                           ?? (0.0, ThresholdConditionType.None));
            // The three tables are keyed by the same value types, so each value has an averaging,
            // tare and threshold entry.
            var valuesTransformer = new AggregateValuesTransformer<ProbeValueId>(
                defaultAverageSeconds,
                defaultTare,
                defaultThreshold);

            var positionsTrackerFactory = new PositionsTrackerFactory();

            var settings = _settingsRepository.TryLoad() ?? new GeneralSettings();
            // In batch mode the queue holds the configured seconds of frames, rounded up and at
            // least one: 2.5 s at 30 fps gives 75, and 0.01 s at 30 fps gives ceil(0.3) = 1.
            // Outside batch mode the length is 1.
            var computationQueueLength = method.MeasurementConfig.IsBatchComputingModeEnabled
                ? (int)Math.Max(
                    Math.Ceiling(
                        settings.RecordingSettings.ComputationQueueLengthSeconds * method.CameraSetup.Fps), 1)
                : 1;

            var isInPlaybackMode = mode == MeasurementMode.Playback;

            // The controller is used only when it reports ready; otherwise the computer receives
            // null and StartTest is not called.
            var heController = _heControllerDevice.IsReady ? _heControllerDevice : null;
            if (heController != null)
            {
                // The test is started and awaited before the computer exists, so a failure here
                // throws before any computer is built.
                await heController.StartTest().ConfigureAwait(false);
            }

            // The lambdas capture mode, method and file path, so every call to a factory delegate
            // creates a new provider, sender or exporter.
            var computer = new RealtimeMethodComputer(
                multiImageSource,
                method,
                inputServiceFactory: () => _inputValuesProviderFactory.TryCreate(mode,
                    inputValueConfigs,
                    inputValueTypes,
                    inputValuesFilePath),
                customValuesProvider,
                specimenAiDetector: _specimenAiDetector,
                fixedDisplayCoordinatesMapperFactory: _fixedDisplayCoordinatesMapperFactory,
                valuesTransformer: valuesTransformer,
                outputValuesSenderFactory: () => _valueSenderFactory.Create(method.OutputValues),
                computedReferenceProbeFactory: _computedReferenceProbeFactory,
                trackedProbeFactory: _trackedProbeFactory,
                inputDataExporterFactory: () => _exporterFactory.CreateInputExporter(mode, inputValueTypes,
                    inputValuesFilePath),
                measurementExporterFactory: () =>
                    _exporterFactory.CreateMeasurementExporter(method, method.MeasurementConfig.DataExportOptions),
                binaryDataExporterFactory: () => _exporterFactory.CreateResultsExporter(method),
                positionsTackerFactory: positionsTrackerFactory,
                heControllerDevice: heController,
                onStarted: onStarted,
                onReferenceSet: onReferenceSet,
                onStopped: onStopped,
                computationQueueLength: computationQueueLength,
                isInPlaybackMode: isInPlaybackMode,
                storeValuesHistory: settings.BatchUpdatesInSeriesGraph);
            return computer;
        }

        public async Task<IMethodComputer> CreateOffline(
            OfflineMethod method,
            Action? onStarted,
            Action? onReferenceSet,
            Action<Exception>? onStopped,
            IProgress<int>? referenceProgress)
        {
            var inputValues = method.GetComputedInputValueTypes();
            var inputValuesFilePath = method.GetRecordedInputValuesFilePath(_appFilePaths);
            var positionsTrackerFactory = new PositionsTrackerFactory();

            var customValueTypes = method.GetComputedCustomValueTypes();
            var calibration = method.MethodConfig.Calibration;
            if (calibration == null)
            {
                throw new ArgumentNullException(nameof(method.MethodConfig.Calibration));
            }

            var cameraModels = calibration.GetCameraModels();
            var calibrationInfo = calibration.GetCalibrationInfo();

            var customValuesProvider =
                await _customValuesProviderFactory.Create(
                        customValueTypes,
                        cameraModels,
                        calibrationInfo.WorkingDistances,
                        (double)method.MethodConfig.DistanceToMeasuringPlane)
                    .ConfigureAwait(false);

            // Storage is initialized only after the calibration check and provider creation
            // succeed, so a failure there leaves the method's storage untouched.
            method.InitializeDataStorage(_trackedProbeFactory);

            var settings = _settingsRepository.TryLoad() ?? new GeneralSettings();

            var computer = new OfflineMethodComputer(
                method,
                () => _inputValuesProviderFactory.TryCreate(inputValues, inputValuesFilePath ?? string.Empty),
                () => _exporterFactory.CreateResultsExporter(method),
                positionsTrackerFactory,
                _computedReferenceProbeFactory,
                _trackedProbeFactory,
                customValuesProvider,
                _specimenAiDetector,
                _fixedDisplayCoordinatesMapperFactory,
                onStarted,
                onReferenceSet,
                onStopped,
                referenceProgress: referenceProgress,
                storeValuesHistory: settings.BatchUpdatesInSeriesGraph);
            return computer;
        }

        /// <summary>
        /// Synchronous: no calibration is needed and no live custom provider is built, because
        /// custom values come from the recorded file named in ResultsInfo, or an empty path when
        /// ResultsInfo or its path is null.
        /// </summary>
        public IMethodComputer CreateImported(OfflineMethod method, Action? onStarted, Action<Exception>? onStopped)
        {
            var inputValues = method.GetComputedInputValueTypes();
            var customValues = method.GetComputedCustomValueTypes();
            var inputValuesFilePath = method.GetRecordedInputValuesFilePath(_appFilePaths);
            method.InitializeDataStorage(_trackedProbeFactory);

            var settings = _settingsRepository.TryLoad() ?? new GeneralSettings();

            // Unlike the offline path, this computer receives no positions tracker, AI detector,
            // coordinates mapper or reference progress.
            var computer = new MethodResultsComputer(
                method,
                () => _inputValuesProviderFactory.TryCreate(inputValues, inputValuesFilePath ?? string.Empty),
                () => _recordedCustomValuesProviderFactory.TryCreate(customValues, method.ResultsInfo?.CustomValuesFilePath ?? string.Empty),
                () => _exporterFactory.CreateResultsExporter(method),
                _computedReferenceProbeFactory,
                _trackedProbeFactory,
                onStarted,
                onStopped,
                storeValuesHistory: settings.BatchUpdatesInSeriesGraph);
            return computer;
        }
    }
}
