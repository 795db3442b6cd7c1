using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;
using Privenex.Application.Requests.Calibration.Dtos;
using Privenex.Application.Requests.Calibration.Queries;
using Privenex.Application.Requests.Cameras.Services;
using Privenex.Infrastructure;
using MideNia.Common.Camera.ViewModels;
using MideNia.Common.Canvas;
using MideNia.Common.Canvas.ViewModels.Probes.Common;
using MideNia.Common.Devices;
using MideNia.Common.Wizard;
using GalriNor.Types.Geometry;
using MediatR;
using Utils.Logger;
using Utils.Wpf.Ui.Dialogs;
using WpfCanvas.Overlays.Markers.ViewModels;
using Privenex.WpfUtils.Tasks;
using GalriNor.Types.Calibration;
using GalriNor.Types.Calibration.Stereo3D;

namespace MideNia.MethodDefinition.ViewModels.Steps
{
    /// <summary>
    /// Camera setup step for 3D methods; active camera indices follow the selected stereo pair and
    /// AoIs of cameras shared with other pairs are kept in step.
    /// </summary>
    public class Method3dCameraSetupStepVm : MethodCameraSetupStepVm<SharedMethod3dWizardData>, IMethod3dCameraSetupStepVm
    {
        private readonly IStereoCameraAccessorFactory _stereoCameraAccessorFactory;

        private IStereoCameraAccessor? _stereoCameraAccessor;

        private IReadOnlyList<int>? _activeCameraIndices;

        private readonly ObservableCollection<ICoordinateSystemViewModel> _coordinateLines = new();

        public Method3dCameraSetupStepVm(StepperWizardSharedDataLocator dataLocator, IDialogService dialogService,
            IUiUpdateTimer uiTimer, IMediator mediator, ICameraControlViewModel cameraControlViewModel,
            IDeviceControlViewModel deviceControlViewModel, IStereoCameraAccessorFactory stereoCameraAccessorFactory) :
            base(dataLocator, dialogService, uiTimer, mediator, cameraControlViewModel, deviceControlViewModel)
        {
            _stereoCameraAccessorFactory = stereoCameraAccessorFactory ??
                                             throw new ArgumentNullException(nameof(stereoCameraAccessorFactory));

            // Registers this step in the shared data so the page and other steps can reach it.
            SharedData.CameraSetupStep = this;

            IsCoordinateSystemAvailable = false;
            IsCoordinateSystemVisible = false;

            // Switching the selected pair rebuilds the canvas, AoIs and coordinate overlays for
            // that pair.
            CameraControlViewModel.SelectedCameraChanged += OnSelectedCameraPairChanged;

            CoordinateLines = new ReadOnlyObservableCollection<ICoordinateSystemViewModel>(_coordinateLines);
        }

        /// <summary>
        /// Only valid after a pair has been selected; before that, or after Cleanup, this is null.
        /// </summary>
        protected override IReadOnlyList<int> ActiveCameraIndices => _activeCameraIndices!;

        protected override RequiredSynchronizationStatus RequiredSynchronizationStatus =>
            RequiredSynchronizationStatus.None;

        protected override async Task InitializeAsync()
        {
            // Description step is required by the controllers and therefore already initialized (method from previous
            //  wizard step cannot be opened anymore).
            var calibrationFileInfo = SharedData.DescriptionStep?.SelectedCalibrationFileInfo;
            if (calibrationFileInfo == null) throw new InvalidOperationException("Calibration must be specified.");
            if (calibrationFileInfo.Cameras.Count == 0)
                throw new InvalidOperationException("At least one camera pair must be selected.");

            // The accessor must exist before UpdateCoordinateSystemAsync, which throws without it.
            _stereoCameraAccessor = _stereoCameraAccessorFactory.Create(calibrationFileInfo.Name);

            var cameras = calibrationFileInfo.GetCameraInfos();
            CameraControlViewModel.SetAvailableCameras(cameras);

            await UpdateCoordinateSystemAsync().ConfigureAwait(true);

            // Coordinate overlays are offered only if the selected pair produced at least one
            // projection.
            IsCoordinateSystemAvailable = _coordinateLines.Count > 0;
        }

        protected override Task<IReadOnlyList<string>> GetAllRequestedCameraIds()
        {
            var calibrationFileInfo = SharedData.DescriptionStep?.SelectedCalibrationFileInfo;
            if (calibrationFileInfo == null) throw new InvalidOperationException("Calibration must be specified.");

            // A camera used by several pairs is requested once, hence Distinct.
            return Task.FromResult((IReadOnlyList<string>)calibrationFileInfo.GetCameraInfos().Cast<StereoCameraInfoDto>()
                .SelectMany(p => p.GetCameraIds()).Distinct().ToList());
        }

        /// <summary>
        /// Writes the AoIs of the active cameras into the full per-camera array, in the same order
        /// as ActiveCameraIndices.
        /// </summary>
        public override void AdjustUserAoi(IReadOnlyList<Rectangle2I> aois)
        {
            var calibrationFileInfo = SharedData.DescriptionStep?.SelectedCalibrationFileInfo;
            if (aois == null) throw new ArgumentNullException(nameof(aois));
            // One AoI per active camera is required, otherwise indices would map to the wrong
            // cameras.
            if (aois.Count != ActiveCameraIndices.Count) throw new ArgumentException("AOI count mismatch.");
            if (calibrationFileInfo == null) throw new InvalidOperationException("Calibration must be specified.");

            var result = CameraControlViewModel.UserAoIs.ToArray();
            for (var i = 0; i < aois.Count; i++)
            {
                result[ActiveCameraIndices[i]] = aois[i];
            }

            if (CameraControlViewModel.SyncCameraAoi)
            {
                // Update shared camera due to synchronized AoI alignment - select new AoI size and shift whole AoI as it
                //  doesn't have to be truly synchronized, however still should not differ too much.
                var newSize = aois.First().Size;
                var allCameraPairs = calibrationFileInfo.GetCameraInfos().Cast<StereoCameraInfoDto>().ToList();
                // Cameras linked through shared cameras, directly or transitively, get the new
                // size but keep their own top-left corner.
                var affectedCameras = GetAffectedCameraIndicesBySharedCamera(
                    (StereoCameraInfoDto)CameraControlViewModel.SelectedCamera!, allCameraPairs);
                foreach (var cameraIndex in affectedCameras)
                {
                    // Synchronize size by reapplying the previous AoI sizes.
                    var adjustedAoI = new Rectangle2I(result[cameraIndex].TopLeft, newSize);

                    // If the AoI is outside of the image - move it (0,0 is always fine within the same group).
                    var imageSize = CameraControlViewModel.CurrentCameraAoIs[cameraIndex].Size;
                    // Clamps the resized AoI into that camera's image so it never extends past the
                    // sensor.
                    result[cameraIndex] = adjustedAoI.GetAdjustedToSize(imageSize);
                }
            }

            CameraControlViewModel.UserAoIs = result;
        }

        protected override async Task UpdateCoordinateSystemAsync()
        {
            if (SharedData.DescriptionStep == null) throw new ArgumentNullException(nameof(SharedData.DescriptionStep));

            // Description step is required by the controllers and therefore already initialized (method from previous
            //  wizard step cannot be opened anymore).
            var calibrationFileInfo = SharedData.DescriptionStep.SelectedCalibrationFileInfo;
            if (calibrationFileInfo == null) throw new ArgumentNullException(nameof(calibrationFileInfo));

            // Regular mode uses a zero plane distance; the other modes pass the specimen distance.
            var distanceToMeasuringPlane = SharedData.DescriptionStep.UseRegularCorrespondenceFindingMode
                ? 0
                : SharedData.DescriptionStep.DistanceToMeasuringPlane;

            // Cleared before the await so stale overlays of a previous pair are not shown.
            _coordinateLines.Clear();

            if (_stereoCameraAccessor == null) throw new InvalidOperationException("_stereoCameraAccessor must be initialized.");
            var imageAoIsLeft = _stereoCameraAccessor.GetImageAoIs(true);
            var imageAoIsRight = _stereoCameraAccessor.GetImageAoIs(false);

            var request = new GetCoordinateSystems3dForFile(calibrationFileInfo.Name, distanceToMeasuringPlane,
                imageAoIsLeft, imageAoIsRight);
            var coordinateSystems =
                await Mediator.Send(request).ConfigureAwait(true);

            // Only a single pair of projections is needed - either for affine or point. While for coordinate system vis
            //  it can be of any type, for point tooltip it is important to use predefined object point (because it is
            //  slightly different for specimen point at 0 mm and 178 mm).
            var selectedProjections = new[]
            {
                coordinateSystems[CameraControlViewModel.SelectedCameraOrPairIndex * 2],
                coordinateSystems[CameraControlViewModel.SelectedCameraOrPairIndex * 2 + 1]
            };
            for (var i = 0; i < selectedProjections.Length; i++)
            {
                // Missing projections are skipped; the index i still tells which camera of the
                // pair an overlay belongs to.
                if (selectedProjections[i] == null) continue;
                _coordinateLines.Add(new CoordinateSystemViewModel(selectedProjections[i], i));
            }
        }

        /// <summary>
        ///     Searches for pairs which have at least one identical camera as at least one of the pairs within the
        ///     initial pair - all the way back.
        /// </summary>
        private IReadOnlyList<int> GetAffectedCameraIndicesBySharedCamera(StereoCameraInfoDto modifiedPair,
            IReadOnlyList<StereoCameraInfoDto> pairsToSearch)
        {
            if (_stereoCameraAccessor == null) throw new InvalidOperationException("_stereoCameraAccessor should be initialized.");
            // The modified pair's own cameras are excluded, leaving only cameras reached through
            // sharing.
            var linkedCameraIds = GetPairsAffectedBySharedCamera(modifiedPair, pairsToSearch).SelectMany(p => p.GetCameraIds())
                .Distinct()
                .Except(modifiedPair.GetCameraIds())
                .ToList();
            return _stereoCameraAccessor.GetCameraIndices(linkedCameraIds);
        }

        /// <summary>
        /// Collects every pair linked to the modified pair by a shared camera, including chains
        /// such as A-B, B-C, C-D; the result has no duplicates and never contains the modified pair
        /// itself.
        /// </summary>
        public static IReadOnlyList<StereoCameraInfoDto> GetPairsAffectedBySharedCamera(StereoCameraInfoDto modifiedPair, IReadOnlyList<StereoCameraInfoDto> pairsToSearch)
        {
            var result = new List<StereoCameraInfoDto>();

            var modifiedPairCameraIds = modifiedPair.GetCameraIds().ToList();
            foreach (var pair in pairsToSearch)
            {
                // Reference comparison, so the modified pair is skipped only if the same instance
                // is in the list.
                if (pair == modifiedPair) continue;
                if (modifiedPairCameraIds.Contains(pair.FirstCameraInfo.CameraId) || modifiedPairCameraIds.Contains(pair.SecondCameraInfo.CameraId))
                {
                    if (!result.Contains(pair))
                    {
                        result.Add(pair);
                    }

                    // Continue the walk with removed modified pair (to avoid infinite loop and false results) and excluding result.
                    var pairsToSearchFurther = pairsToSearch.Except(new[]{modifiedPair, pair}).ToList();
                    var furtherPairsAffectedByRevealedCamera = GetPairsAffectedBySharedCamera(pair, pairsToSearchFurther);
                    foreach (var nextPair in furtherPairsAffectedByRevealedCamera)
                    {
                        if (!result.Contains(nextPair))
                        {
                            result.Add(nextPair);
                        }
                    }
                }
            }

            return result;
        }

        private void OnSelectedCameraPairChanged(object? sender, EventArgs e)
        {
            // The canvas must exist before any pair selection, since the handler sizes images on
            // it.
            if (ImageCanvas == null)
            {
                throw new InvalidOperationException("Logic error - image canvas must be initialized.");
            }

            // If a camera changed but it wasn't group it means it was reset - so this isn't an error as well
            if (CameraControlViewModel.SelectedCamera is not StereoCameraInfoDto selectedCameraInfo)
                return;

            // Active indices must be updated first because the size and AoI lookups below read
            // them.
            SwitchActiveCameraIndices(selectedCameraInfo);

            // First change image canvas sizes, then position objects
            var sizes = GetCurrentAoISizeOfActiveCameras();
            ImageCanvas.InitializeImages(sizes, false);

            var aois = GetUserAoIOfActiveCameras();
            ImageCanvas.SetUserAoIs(aois);

            // Fire-and-forget; failures are only logged, so overlays may stay empty after an
            // error.
            UpdateCoordinateSystemAsync().WithLogger(Log);
        }

        private void SwitchActiveCameraIndices(StereoCameraInfoDto selectedCameraInfo)
        {
            if (_stereoCameraAccessor == null)
                throw new InvalidOperationException("StereoCameraAccessor should be initialized.");

            // Important: if a camera of the currently selected pair lingers in other groups in combination with
            // another camera, this other camera must be stopped because the API doesn't allow two as a required
            // number of cameras at a time must be exact (either MinNumberOfCameras+1 or MinNumberOfCameras). If just
            // one camera is stopped, the whole group is eliminated (Privenex.Application.Commands.Cameras.Services.DoCameraControl).
            _activeCameraIndices = _stereoCameraAccessor.GetCameraIndices(selectedCameraInfo.GetCameraIds());
        }

        private IReadOnlyList<Rectangle2I> GetUserAoIOfActiveCameras()
        {
            return ActiveCameraIndices.Select(i => CameraControlViewModel.UserAoIs[i]).ToList();
        }

        /// <summary>
        /// Clearing the accessor and indices forces InitializeAsync and a new pair selection before
        /// reuse.
        /// </summary>
        public override void Cleanup()
        {
            base.Cleanup();

            _activeCameraIndices = null;
            _stereoCameraAccessor = null;

            _coordinateLines.Clear();

            CameraControlViewModel.Cleanup();
        }
    }
}
