/*
 * Provides live-camera support for the composite adjustment step. An injected factory builds the
 * stereo camera accessor, and that accessor supplies the camera ids used to fetch the latest
 * images and the areas of interest for each pair. The 3D coordinates mapper is built from
 * AdjustedCalibrations together with the stereo estimates a subclass provides.
 * AreOtherPairedCamerasShown decides which camera of each pair is treated as primary for images
 * and areas of interest.
 */
using Privenex.Application.Requests.Calibration.Queries;
using Privenex.Application.Requests.Calibration.Services;
using Privenex.Application.Requests.Cameras.Queries;
using Privenex.Application.Requests.Cameras.Services;
using Privenex.Application.Requests.Common.Services;
using Privenex.Application.Requests.Methods.Dtos;
using Privenex.Application.Requests.Methods.Factories;
using MideNia.Calibration.ViewModels.Markers;
using MideNia.Common.Camera.ViewModels;
using MideNia.Common.Controls.ViewModel;
using MideNia.Common.Devices;
using GalriNor.Types;
using GalriNor.Types.Grid;
using GalriNor.Types.Geometry;
using GalriNor.Types.Calibration;
using GalriNor.Types.Calibration.Stereo3D;
using GalriNor.Types.Utilities;
using MediatR;
using Utils.Wpf.Ui.Dialogs;

namespace MideNia.Calibration.ViewModels.Steps
{
	/// <summary>This partially defines a calibration run. It allows
	/// the estimates including camera poses to be adjusted until 
	/// it results in a waterproof calibration.</summary>
	public abstract class CalibRealtimeCompositeAdjustmentVmBase : CalibCompositeAdjustmentVmBase
	{
		#region Private Fields

		private readonly IStereoCameraAccessorFactory _stereoCameraAccessorFactory;

		#endregion

		#region Constructor

		protected CalibRealtimeCompositeAdjustmentVmBase(IDialogService dialogService,
			IMediator mediator,
			ICaliper3dViewModelFactory caliper3dViewModelFactory,
			IDetachableCoordinateSystemViewModelFactory coordinateSystem3dViewModelFactory,
			IComputationOptionsFactory optionsFactory,
			IStereoCameraAccessorFactory stereoCameraAccessorFactory,
			IDeviceControlViewModel deviceControlViewModel,
			ICameraControlViewModel cameraControlViewModel)
			: base(dialogService, mediator, caliper3dViewModelFactory, coordinateSystem3dViewModelFactory, optionsFactory, deviceControlViewModel, cameraControlViewModel)
		{
			_stereoCameraAccessorFactory = stereoCameraAccessorFactory ?? throw new ArgumentNullException(nameof(stereoCameraAccessorFactory));
		}
		#endregion

		#region Private Properties

		/// <summary>
		/// A new array is built on every read, and either entry may be null because the array is
		/// typed as nullable; the trailing ! only silences the compiler's nullability warning.
		/// </summary>
		private IReadOnlyList<IActivatableViewModel> ActivatableViewModels => new IActivatableViewModel?[] { CameraControlViewModel, DeviceControlViewModel }!;

		#endregion

		#region Base Class Overrides

		public override async Task OnActivateAsync()
		{
			// The camera and device controls are activated before the base step's own activation.
			await ActivatableViewModels.ActivateAllNullableAsync().ConfigureAwait(true);
			await base.OnActivateAsync().ConfigureAwait(true);
		}

		public override async Task OnDeactivateAsync()
		{
			// The controls are deactivated first here too, before the base step's own
			// deactivation.
			await ActivatableViewModels.DeactivateAllNullableAsync().ConfigureAwait(true);
			await base.OnDeactivateAsync().ConfigureAwait(true);
		}

		protected override IStereoCameraAccessor CreateStereoCameraAccessor(IReadOnlyList<StereoCameraPair> pairs)
		{
			return _stereoCameraAccessorFactory.Create(pairs);
		}
		protected override async Task<IDisplayCoordinatesMapperWithOptions3D> CreateCoordinatesMapperAsync(IReadOnlyList<StereoCameraPair> pairs,
			            CorrespondenceFinderOptionsDto correspondenceFinderOptionsDto)
		{
			// AdjustedCalibrations must already be assigned; otherwise there is nothing to map
			// with and the call throws.
			if (AdjustedCalibrations == null)
			{
				throw new InvalidOperationException("Logic error - GetAdjustedCalibrationsAsync() must be called (and assigned) first.");
			}

			// The abstract hook lets each subclass choose which initial stereo estimates are
			// passed to the mapper request.
			var used3DPoints = GetInitialStereoEstimates();

			var request = new GetCoordinatesMapper3dForComputedCalibrations(AdjustedCalibrations,
				pairs,
				correspondenceFinderOptionsDto,
				used3DPoints,
				false);

			return await Mediator.Send(request).ConfigureAwait(true);
		}

		protected abstract IReadOnlyList<IStereoEstimates> GetInitialStereoEstimates();

		protected override async Task<RetainableList<CameraImageB>?> GetCameraImagesAsync()
		{
			if (StereoCameraAccessor == null)
			{
				return null;			// This should never happen since this is only called after we try to aquire images.
			}

			// The flag is inverted: when AreOtherPairedCamerasShown is false, true is passed; when
			// it is true, false is passed.
			var camIds = StereoCameraAccessor.GetCameraIds(!AreOtherPairedCamerasShown).ToArray();

			// The fetched images are disposed when the using block ends, so they are first copied
			// into a retainable list; a null response gives null.
			using (var cameraImages = await Mediator.Send(new GetLastCameraImages(true, camIds)).ConfigureAwait(true))
			{
				return cameraImages?.ToRetainableList(true);
			}
		}

		protected override (Rectangle2I FirstAoi, Rectangle2I SecondAoi) GetImageAoIs(int pairIndex)
		{
			if (StereoCameraAccessor == null)
			{
				throw new InvalidOperationException("Logic error - StereoCameraAccessor must be initialized.");
			}

			// The two calls take opposite flags, so primary and secondary swap when
			// AreOtherPairedCamerasShown changes; pairIndex must be in range for both arrays.
			var primaryImageAois = StereoCameraAccessor.GetImageAoIs(!AreOtherPairedCamerasShown);
			var secondaryImageAois = StereoCameraAccessor.GetImageAoIs(AreOtherPairedCamerasShown);

			return (primaryImageAois[pairIndex], secondaryImageAois[pairIndex]);
		}

		#endregion
	}
}
