/*
 * Base view model for calibration steps that find a calibration grid in the camera images. A
 * derived class supplies the detection itself through DetectGrid. DetectSingleGridAsync first
 * clears the grids and coordinate lines shown so far. It then runs detection and fills the two
 * private observable collections, which are exposed read-only for binding. It records either no
 * error or an error message, and returns the average reprojection errors. Validation asks the
 * derived class for its collected DetectedGridInfoLegacy entries and reports the derived warning
 * when none is valid. Cleanup resets the error text and both collections.
 */
using Privenex.Application.Requests.Calibration.Commands;
using Privenex.Application.Requests.Calibration.Dtos;
using Privenex.Application.Requests.Calibration.Services;
using MideNia.Calibration.Resources;
using MideNia.Calibration.ViewModels.Markers;
using MideNia.Common.Camera.ViewModels;
using MideNia.Common.Devices;
using GalriNor.Types.Calibration;
using GalriNor.Types.Geometry;
using MediatR;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;
using Utils.Common.Extensions;
using Utils.Wpf.Ui.Dialogs;
using WpfCanvas.Overlays.Markers.ViewModels;

namespace MideNia.Calibration.ViewModels.Steps
{
    public abstract class CalibGridDefinitionVmBaseLegacy : CalibDefinitionVmBaseLegacy
    {
        /// <summary>
        /// Null or whitespace means no detection error; HasDetectionErrors is derived from this
        /// text alone.
        /// </summary>
        private string? _detectionErrorMessage;
        private readonly ObservableCollection<ICalibrationGridViewModel> _detectedCalibGrids = new();
        private readonly ObservableCollection<ICoordinateSystemViewModel> _detectedCoordinateLines = new();

        protected CalibGridDefinitionVmBaseLegacy(
            IMediator mediator,
            IDialogService dialogService,
            ICameraControlViewModel cameraControlViewModel,
            IDeviceControlViewModel deviceControlViewModel)
            : base(mediator, cameraControlViewModel, deviceControlViewModel)
        {
            DialogService = dialogService ?? throw new ArgumentNullException(nameof(dialogService));
            DetectedCalibGrids = new ReadOnlyObservableCollection<ICalibrationGridViewModel>(_detectedCalibGrids);
            DetectedCoordinateLines = new ReadOnlyObservableCollection<ICoordinateSystemViewModel>(_detectedCoordinateLines);
        }

        protected IDialogService DialogService { get; }
        protected abstract string GetMissingCalibrationsWarning();
        protected abstract IReadOnlyList<DetectedGridInfoLegacy> GetDetectedGridInfos();

        public ReadOnlyObservableCollection<ICalibrationGridViewModel> DetectedCalibGrids { get; }

        public ReadOnlyObservableCollection<ICoordinateSystemViewModel> DetectedCoordinateLines { get; }

        public bool HasDetectionErrors => !string.IsNullOrWhiteSpace(DetectionErrorMessage);

        public string? DetectionErrorMessage
        {
            get => _detectionErrorMessage;
            private set
            {
                // An ordinal equality check stops repeated notifications for the same text. Both
                // properties are raised because HasDetectionErrors has no backing field of its
                // own.
                if (string.Equals(_detectionErrorMessage, value, StringComparison.Ordinal))
                    return;

                _detectionErrorMessage = value;
                OnPropertyChanged(nameof(HasDetectionErrors));
                OnPropertyChanged(nameof(DetectionErrorMessage));
            }
        }

        public override string? GetValidationErrors()
        {
            var detectedInfos = GetDetectedGridInfos();

            // All is true for an empty list, so having no entries also yields the warning. Null
            // entries count as not valid.
            if (detectedInfos.All(i => i?.IsValid != true))
            {
                return GetMissingCalibrationsWarning();
            }

            return null;
        }

        /// <summary>
        /// Grid steps place no markers, so the base hook is left empty.
        /// </summary>
        protected override void InitializeMarkers(IReadOnlyList<Size2I> aoiSizes) { }

        protected abstract System.Threading.Tasks.Task<GridDetectionResultDto> DetectGrid(decimal gridDistanceToReferencePlane);

        public override void Cleanup()
        {
            base.Cleanup();

            DetectionErrorMessage = null;
            _detectedCalibGrids.Clear();
            _detectedCoordinateLines.Clear();
        }

        protected async Task<bool> CanOverrideDetectedGridAsync(bool isSingleDistance)
        {
            // ConfigureAwait(true) resumes on the captured context after the question dialog
            // closes.
            var result = await DialogService
                .ShowQuestion(Strings.GridAlreadyDetected,
                    (isSingleDistance)
                        ? Strings.GridAlreadyDetectedSingleDistance
                        : Strings.GridAlreadyDetectedMsg)
                .ConfigureAwait(true);
            return result.IsAffirmative();
        }

        protected async Task<DetectedGridInfoLegacy> DetectSingleGridAsync(decimal distanceToReferencePlane)
        {
            try
            {
                // Clearing before the checks means any failure below leaves both collections empty
                // rather than showing stale results.
                _detectedCalibGrids.Clear();
                _detectedCoordinateLines.Clear();

                if (CalibrationService == null)
                    throw new InvalidOperationException("Calibration service has not been created.");

                if (CalibConfigurationStep?.SelectedCameraInfo == null)
                    throw new InvalidOperationException("Configuration step has invalid state.");

                var result = await DetectGrid(distanceToReferencePlane).ConfigureAwait(true);

                // The position in DetectedGrids is used as the camera index. A null entry is
                // skipped but still uses up an index, so [g0, null, g2] yields view models for
                // cameras 0 and 2.
                for (var cameraIndex = 0; cameraIndex < result.DetectedGrids.Count; cameraIndex++)
                {
                    var dto = result.DetectedGrids[cameraIndex];
                    if (dto == null)
                        continue;

                    var calGridVm = new CalibrationGridViewModel(dto, cameraIndex);
                    _detectedCalibGrids.Add(calGridVm);
                }

                // The full list, nulls included, is passed so that each coordinate info stays at
                // its camera's position.
                AddCoordinateSystems(result.DetectedGrids.Select(grid => grid?.CoordInfo).ToList(), _detectedCoordinateLines);
                DetectionErrorMessage = null;

                return new DetectedGridInfoLegacy
                {
                    Errors = result.AvgReprojectionErrors
                };
            }
            catch (Exception ex)
            {
                // For ExtendedCalibrationFailedException the message is the description of each
                // detection result, one per line; any other exception contributes only its own
                // message.
                var extendedException = ex as ExtendedCalibrationFailedException;
                DetectionErrorMessage = (extendedException != null) ?
                    string.Join(Environment.NewLine, extendedException!.DetectionResults.Select(r => r.GetDescription()))
                    : ex.Message;
                Log.Warn(ex.Message);
                // Failure is reported through the returned info with a single null error entry
                // instead of rethrowing.
                return new DetectedGridInfoLegacy { Errors = new double?[1] };
            }
        }
    }
}
