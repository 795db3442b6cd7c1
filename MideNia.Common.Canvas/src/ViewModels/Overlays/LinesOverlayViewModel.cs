/*
 * Manages plain line probes on the canvas overlay. The Line licence feature gates adding a probe.
 * New probes are built from a freshly created reference DTO placed at the click point, and stored
 * probes are rebuilt from their reference DTOs through the same method. Unlike the bend-line and
 * extreme-line overlays, it needs no mediator or layout service. ValueConverterService and the
 * base-class services must be assigned before any probe is built.
 */
using System;
using MideNia.Common.Canvas.ViewModels.Overlays.Common;
using MideNia.Common.Canvas.ViewModels.Probes;
using Privenex.Application.Requests.Methods.Dtos;
using Privenex.Application.Requests.Methods.Services;
using Privenex.Application.Requests.Measurement.Dtos;
using MideNia.Common.Options;
using GalriNor.Types.Calibration;
using Sentinel.Licensing;
using Utils.Logger;
using Utils.Wpf.Ui.MessageBox;
using WpfCanvas.Overlays.Markers.ViewModels;

namespace MideNia.Common.Canvas.ViewModels.Overlays
{
    public class LinesOverlayViewModel : ProbesOverlayViewModel<ILineMarkerViewModel, LineProbeViewModel, ReferenceLineProbeDto, TrackedLineProbeDto>
    {
        public LinesOverlayViewModel(IReferenceProbeDtoFactory referenceProbeFactory) : base(referenceProbeFactory)
        {
        }

        public override ProbeTypeDto Type => ProbeTypeDto.Line;

        private IMethodValueConverterService? _valueConverterService;
        /// <summary>
        /// CreateProbeViewModelFromDto throws InvalidOperationException while this is null. The
        /// guard raises PropertyChanged only when the reference changes.
        /// </summary>
        public IMethodValueConverterService? ValueConverterService
        {
            get { return _valueConverterService; }
            set
            {
                if (Equals(_valueConverterService, value)) return;
                _valueConverterService = value;
                OnPropertyChanged();
            }
        }

        protected override bool LicenseAllowsProbeAdd()
        {
            // A missing licence manager throws instead of counting as a denied feature.
            if (LicenseManager == null) throw new InvalidOperationException();
            return LicenseManager.IsFeatureAvailable(Feature.Line);
        }

        protected override LineProbeViewModel CreateNewProbeViewModel(CameraPointPx position)
        {
            if (CoordinatesMapper == null)
            {
                throw new InvalidOperationException("Logic error - coordinates mapper is not assigned!");
            }

            // The mapper's Is3D picks the DTO form. The view model is then built exactly as for a
            // stored probe.
            var refProbeDto = ReferenceProbeFactory.Create<ReferenceLineProbeDto>(CoordinatesMapper.Is3D);
            var probeViewModel = CreateProbeViewModelFromDto(refProbeDto);
            // Start and end coincide at the click point, giving a zero-length line at first.
            probeViewModel.StartPoint = position;
            probeViewModel.EndPoint = position;
            // Enabled only after the initial points have been placed.
            probeViewModel.AreAutomaticChangesAndNotificationsEnabled = true;
            return probeViewModel;
        }

        protected override LineProbeViewModel CreateProbeViewModelFromDto(ReferenceLineProbeDto refDto)
        {
            // The probe type is passed explicitly as the first argument. Every service is
            // null-checked inline, left to right, so CoordinatesMapper is checked before it is
            // read for Is3D.
            var probeViewModel = new LineProbeViewModel(ProbeTypeDto.Line,
                                                        refDto.Id,
                                                        refDto.L0, DialogService ?? throw new InvalidOperationException(), CoordinatesMapper ?? throw new InvalidOperationException(), ProbeInfoProvider ?? throw new InvalidOperationException(), ShapeDetector ?? throw new InvalidOperationException(), ValueConverterService  ?? throw new InvalidOperationException(), LicenseManager  ?? throw new InvalidOperationException(), IsApiDeviceRunning,
                                                        PointComputationOptions.CreateFromDto(refDto.ComputationOptions, CoordinatesMapper.Is3D, ProbeTypeDto.Line), CirclePairDetectionOptions.CreateFromDto(CirclePairDetectionOptionsDto ?? throw new InvalidOperationException()), SpecimenAiDetectionOptions.CreateFromDto(SpecimenAiDetectionOptionsDto ?? throw new InvalidOperationException()))
                                                        {
                                                            Alias = refDto.Alias,
                                                            ApiTotalLengthOffset = refDto.ApiTotalLengthOffset
                                                        };
            // Detection options are copied into the view model's existing options object after
            // construction.
            probeViewModel.ProbeDetectionOptions.UpdateFromDto(refDto.ProbeDetectionOptions);
            // Computed value types are applied after all other DTO settings.
            TrySetProbeComputedValueTypes(refDto, probeViewModel);
            return probeViewModel;
        }
    }
}
