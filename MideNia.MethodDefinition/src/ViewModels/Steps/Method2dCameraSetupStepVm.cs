/*
 * Camera setup wizard step for 2D methods. It reads the calibration chosen in the description step
 * from the shared wizard data and derives camera ids and active indices from it. It then sizes the
 * canvas images from the current AOIs and builds coordinate-system overlays for the chosen
 * distance to the measuring plane. InitializeAsync needs both a selected calibration and a canvas
 * already set, and throws otherwise. The coordinate line list is rebuilt on every
 * UpdateCoordinateSystemAsync call. Cleanup drops the indices and overlays so the step can be
 * initialized again.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using System.Threading.Tasks;
using Privenex.Application.Requests.Calibration.Dtos;
using Privenex.Application.Requests.Calibration.Queries;
using Privenex.Infrastructure;
using MideNia.Common.Camera.ViewModels;
using MideNia.Common.Canvas.ViewModels.Probes.Common;
using MideNia.Common.Devices;
using MideNia.Common.Wizard;
using GalriNor.Types.Geometry;
using MediatR;
using Utils.Wpf.Ui.Dialogs;
using WpfCanvas.Overlays.Markers.ViewModels;

namespace MideNia.MethodDefinition.ViewModels.Steps
{
	/// <summary>
	/// Supplies the 2D-specific parts of the generic camera setup step: camera ids from the
	/// calibration file, no synchronization requirement, and AOI-dependent coordinate lines.
	/// </summary>
	public class Method2dCameraSetupStepVm : MethodCameraSetupStepVm<SharedMethod2dWizardData>, IMethod2dCameraSetupStepVm
	{
		/// <summary>
		/// Null until InitializeAsync assigns it and null again after Cleanup; ActiveCameraIndices
		/// hands it out with the null-forgiving operator, so base members that enumerate it only
		/// work in between.
		/// </summary>
		private IReadOnlyList<int>? _activeCameraIndices;

		/// <summary>
		/// Backing list for CoordinateLines; only this class changes it, and consumers see it
		/// through the read-only wrapper made in the constructor.
		/// </summary>
		private readonly ObservableCollection<ICoordinateSystemViewModel> _coordinateLines =
			[];


		public Method2dCameraSetupStepVm(
			IUiUpdateTimer uiTimer,
			IDialogService dialogService,
			IMediator mediator,
			ICameraControlViewModel cameraControlViewModel,
			StepperWizardSharedDataLocator dataLocator,
			IDeviceControlViewModel deviceControlViewModel)
			: base(dataLocator,
				dialogService,
				uiTimer,
				mediator,
				cameraControlViewModel,
				deviceControlViewModel)
		{
			// Registering in the shared data lets other steps reach this instance through
			// SharedData.CameraSetupStep.
			SharedData.CameraSetupStep = this;

			// The wrapper views the same list, so later Clear and Add calls notify bound views
			// without replacing the property.
			CoordinateLines = new ReadOnlyObservableCollection<ICoordinateSystemViewModel>(_coordinateLines);
		}


		protected override IReadOnlyList<int> ActiveCameraIndices => _activeCameraIndices!;

		/// <summary>
		/// 2D methods need no camera synchronization state.
		/// </summary>
		protected override RequiredSynchronizationStatus RequiredSynchronizationStatus => RequiredSynchronizationStatus.None;


		protected override async Task InitializeAsync()
		{
			// The calibration comes from the description step; without it there are no camera ids
			// or coordinate systems to compute.
			CalibrationFileInfoDto? calibrationFileInfo = SharedData.DescriptionStep?.SelectedCalibrationFileInfo;
			if (calibrationFileInfo is null)
			{
				throw new InvalidOperationException("Calibration must be specified.");
			}

			if (ImageCanvas is null)
			{
				throw new InvalidOperationException("Logic error - image canvas must be initialized.");
			}

			// Ids come in the calibration's camera info order.
			IReadOnlyList<string> cameraIds = await GetAllRequestedCameraIds().ConfigureAwait(true);

			// Devices.CameraIds can be in arbitrary order, canvas must show images ordered ascending.
			// Order here is 0, 1, 2, 3.
			_activeCameraIndices = cameraIds
				.Select((id, i) => i)
				.ToArray();

			IReadOnlyList<ICameraInfo> cameraCfgs = calibrationFileInfo.GetCameraInfos();
			// The camera control receives the calibration's camera infos; the AOI sizes read next
			// come from its CurrentCameraAoIs, indexed by the active indices.
			CameraControlViewModel.SetAvailableCameras(cameraCfgs);

			// Image canvas needs to be updated with AOI size and count - to reserve array sizes.
			IReadOnlyList<Size2I> AoISizesOfActiveCameras = GetCurrentAoISizeOfActiveCameras();
			ImageCanvas.InitializeImages(AoISizesOfActiveCameras, false);

			// Initial update of coordinate plane based on distance from file.
			await UpdateCoordinateSystemAsync().ConfigureAwait(true);
			// The flag is true when at least one non-null coordinate system came back; for example
			// a result of [null, dto] adds one line and sets it.
			IsCoordinateSystemAvailable = _coordinateLines.Count > 0;
		}

		/// <summary>
		/// Synchronous work wrapped in a completed task; the cast throws InvalidCastException if
		/// any camera info is not a CameraInfoDto.
		/// </summary>
		protected override Task<IReadOnlyList<string>> GetAllRequestedCameraIds()
		{
			CalibrationFileInfoDto? calibrationFileInfo = SharedData.DescriptionStep?.SelectedCalibrationFileInfo;
			if (calibrationFileInfo is null)
			{
				throw new InvalidOperationException("Calibration must be specified.");
			}

			return Task.FromResult<IReadOnlyList<string>>(calibrationFileInfo.GetCameraInfos()
				.Cast<CameraInfoDto>()
				.Select(o => o.CameraId)
				.ToList());
		}

		protected override async Task UpdateCoordinateSystemAsync()
		{
			CalibrationFileInfoDto? calibrationFileInfo = SharedData.DescriptionStep?.SelectedCalibrationFileInfo;
			if (calibrationFileInfo is null)
			{
				throw new InvalidOperationException("Calibration must be specified.");
			}

			// Both values are required: the query needs the calibration name and the plane
			// distance.
			decimal? distanceToMeasuringPlane = SharedData.DescriptionStep?.DistanceToMeasuringPlane;
			if (distanceToMeasuringPlane is null)
			{
				throw new InvalidOperationException("Distance to measuring plane must be specified.");
			}

			// Cleared before the query so lines from an earlier AOI or distance do not remain; if
			// the query throws, the list stays empty.
			_coordinateLines.Clear();

			// The query also receives the current AOIs, so a changed AOI gives a different result.
			var aois = CameraControlViewModel.CurrentCameraAoIs.ToList();

			var cmd = new GetCoordinateSystems2dForFile(calibrationFileInfo.Name, distanceToMeasuringPlane.Value, aois);
			List<CoordinateSystemPointsDto> coordinateSystems =
				(await Mediator.Send(cmd).ConfigureAwait(true)) !;
			// The index i is kept when null entries are skipped, so each view model carries its
			// position in the result; [a, null, c] gives view models with indices 0 and 2.
			for (var i = 0; i < coordinateSystems.Count; i++)
			{
				CoordinateSystemPointsDto? coordinateSystem = coordinateSystems[i];
				if (coordinateSystem is null)
				{
					continue;
				}

				_coordinateLines.Add(new CoordinateSystemViewModel(coordinateSystem, i));
			}
		}

		/// <summary>
		/// The canvas check runs before the base handler, which mirrors IsAoiControlActive; then
		/// SyncCameraAoi is mirrored onto the canvas.
		/// </summary>
		protected override void CameraControlViewModelOnPropertyChanged(object? sender, PropertyChangedEventArgs e)
		{
			if (ImageCanvas is null)
			{
				throw new InvalidOperationException("Logic error - image canvas must be initialized.");
			}

			base.CameraControlViewModelOnPropertyChanged(sender, e);
			if (e.PropertyName == nameof(ICameraControlViewModel.SyncCameraAoi))
			{
				ImageCanvas.SynchronizeAoiSize = CameraControlViewModel.SyncCameraAoi;
			}
		}

		/// <summary>
		/// Replaces the user AOIs only when the count matches the existing list, keeping one
		/// rectangle per camera.
		/// </summary>
		public override void AdjustUserAoi(IReadOnlyList<Rectangle2I> aois)
		{
			if (aois is null)
			{
				throw new ArgumentNullException(nameof(aois));
			}

			if (aois.Count != CameraControlViewModel.UserAoIs.Count)
			{
				throw new ArgumentException("AOI count mismatch.");
			}

			CameraControlViewModel.UserAoIs = aois;
		}

		/// <summary>
		/// Base Cleanup runs first and resets the canvas and flags, throwing if no canvas was set;
		/// then the camera control and local state are cleared.
		/// </summary>
		public override void Cleanup()
		{
			base.Cleanup();

			CameraControlViewModel.Cleanup();

			_activeCameraIndices = null;

			_coordinateLines.Clear();
		}
	}
}
