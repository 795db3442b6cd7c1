using Privenex.Application.Requests.Calibration.Commands;
using Privenex.Application.Requests.Calibration.Dtos;
using Privenex.Application.Requests.Calibration.Queries;
using Privenex.Application.Requests.Calibration.Services;
using Privenex.Application.Requests.Cameras.Queries;
using Privenex.Application.Requests.Cameras.Services;
using Privenex.Application.Requests.Methods.Factories;
using GalriNor.Types;
using GalriNor.Types.Grid;
using GalriNor.Types.Geometry;
using GalriNor.Types.Calibration.Stereo3D;
using GalriNor.Types.Utilities;
using MediatR;
using Utils.Wpf.Ui.Dialogs;

namespace MideNia.Calibration.ViewModels.Steps
{
	/// <summary>
	/// Camera pose definition step that works on live cameras: camera models come from the
	/// repository when an existing model is given, otherwise from the calibration computed in an
	/// earlier step.
	/// </summary>
	public class CalibRealtimeCameraPoseDefinitionVm : CalibCameraPoseDefinitionVmBase
	{
		#region Private Fields

		private readonly IStereoCameraAccessorFactory _stereoCameraAccessorFactory;

		// The following values are initialized in Initialize().
		//
		private IReadOnlyList<(CameraModelDto CameraModel0, CameraModelDto CameraModel1)>? _existingCameraModels;
		private IReadOnlyList<ICameraInfo>? _calibratedCameras;
		private IReadOnlyList<IComputedCalibration>? _computedCameraModels;

		#endregion


		#region Constructor

		public CalibRealtimeCameraPoseDefinitionVm(IDialogService dialogService,
			IMediator mediator,
			IComputationOptionsFactory optionsFactory,
			IStereoCameraAccessorFactory stereoCameraAccessorFactory)
			: base(dialogService,  mediator, optionsFactory)
		{
			_stereoCameraAccessorFactory = stereoCameraAccessorFactory ?? throw new ArgumentNullException(nameof(stereoCameraAccessorFactory));
		}

		#endregion


		#region Public Methods

		// Once initialized, the camera pose definition will use the computedCameraModels as an initial value
		// of the camera models.
		//
		// Parameters:
		// calibratedCameras: is the calibrated camera information for which the computedCameraModels were generated.
		//
		// computedCameraModels: is the results from the camera info calibration.
		//
		// existingCameraModels: the existing camera models stored in the database.
		// Their Id and Source are used to load the camera models from the repository.
		//
		// calibrationSettings: The calibration settings to use to define the calibration for camera pose definition.
		//
		// pairInfos: the camera pairs.
		//
		public async Task Initialize(IReadOnlyList<ICameraInfo> calibratedCameras,
			IReadOnlyList<IComputedCalibration> computedCameraModels,
			IReadOnlyList<(CameraModelDto CameraModel0, CameraModelDto CameraModel1)> existingCameraModels,
			CalibrationSettingsDto calibrationSettings,
			IReadOnlyList<StereoCameraInfoDto> pairInfos)
		{
			// Only existing models are checked for null; calibrated and computed lists may be null
			// and are only required when a pair has no existing model.
			_existingCameraModels = existingCameraModels ?? throw new ArgumentNullException(nameof(existingCameraModels));
			_calibratedCameras = calibratedCameras;
			_computedCameraModels = computedCameraModels;

			// The fields must be set before the base initialization, which may ask for the camera
			// models through GetComputedCameraModelsAsync.
			await Initialize(calibrationSettings, pairInfos).ConfigureAwait(true);
		}
		#endregion

		#region Baseclass Overrides

		/// <summary>
		/// Tells the base class that images come from live cameras rather than from stored images.
		/// </summary>
		public override bool HasLiveCameras => true;

		protected override IStereoCameraAccessor CreateStereoCameraAccessor(IReadOnlyList<StereoCameraPair> pairs)
		{
			return _stereoCameraAccessorFactory.Create(pairs);
		}

		protected override async Task<IReadOnlyList<(IComputedCalibration cameraComputedCalibration0, IComputedCalibration cameraComputedCalibration1)>> GetComputedCameraModelsAsync(IReadOnlyList<StereoCameraInfoDto> selectedCameras)
		{
			if (_existingCameraModels == null)
			{
				throw new InvalidOperationException("Logic error - Initialize() must be called first.");
			}

			// The _existingCameraModels might have less entries than the selected cameras.
			var cameraModels = new List<(IComputedCalibration cameraModel0, IComputedCalibration cameraModel1)>();

			for(int i = 0; i < selectedCameras.Count; i++)
			{
				var camPair = selectedCameras[i];
				// Pairs past the end of the existing list get a default tuple, so both models are
				// null and the computed calibration is used instead.
				var etup = i < _existingCameraModels.Count ? _existingCameraModels[i] : default;
				// Each camera is resolved on its own, so one pair can mix a stored model for one
				// camera with a computed model for the other.
				var cam0CameraModel = await GetCameraModel(camPair.FirstCameraInfo, etup.CameraModel0).ConfigureAwait(true);
				var cam1CameraModel = await GetCameraModel(camPair.SecondCameraInfo, etup.CameraModel1).ConfigureAwait(true);

				cameraModels.Add((cam0CameraModel, cam1CameraModel));
			}

			return cameraModels;
		}

		protected override async Task<ICameraPoseCalibrationService3D> CreatePoseCalibrationServiceAsync(int pairIndex, IComputedCalibration cameraModel0, IComputedCalibration cameraModel1)
		{
			if (AvailableCameraPairs == null)
			{
				throw new InvalidOperationException("Logic error - Initialize() must be called first.");
			}

			// pairIndex must be a valid index into AvailableCameraPairs; the service is built for
			// that single pair with the current length unit.
			var request = new CreateRealtimeCameraPoseCalibrationService3D(AvailableCameraPairs[pairIndex],
																			cameraModel0,
																			cameraModel1,
																			LengthUnitName);

			return await Mediator.Send(request).ConfigureAwait(true);
		}

		protected override async Task<RetainableList<CameraImageB>?> GetCameraImagesAsync(bool firstNotSecond)
		{
			if (StereoCameraAccessor == null)
			{
				return null;			// This should never happen since this is only called after we try to aquire images.
			}

			// Ids of the first cameras of each pair when firstNotSecond is true, otherwise of the
			// second cameras.
			var camIds = StereoCameraAccessor.GetCameraIds(firstNotSecond).ToArray();

			// The fetched collection is disposed on leaving the block, so the images are handed on
			// as a retained list that stays valid for the caller.
			using(var cameraImages = await Mediator.Send(new GetLastCameraImages(true, camIds)).ConfigureAwait(true))
			{
				return cameraImages?.ToRetainableList(true);
			}
		}

		protected override (Rectangle2I, Rectangle2I) GetImageAoIs(int pairIndex)
		{
			if(StereoCameraAccessor == null)
			{ 
				throw new InvalidOperationException("Logic error - StereoCameraAccessor must be initialized.");
			}

			// The first and second lists are indexed by the same pair index, so both must hold one
			// entry per pair in the same order.
			var firstImageAois = StereoCameraAccessor.GetImageAoIs(true);
			var secondImageAois = StereoCameraAccessor.GetImageAoIs(false);

			return (firstImageAois[pairIndex], secondImageAois[pairIndex]);
		}

		#endregion

		#region Private Methods

		private async Task<IComputedCalibration> GetCameraModel(CameraInfoDto cameraInfo, CameraModelDto? cameraModelDto)
		{
			// A stored model takes priority over a computed one; its Id and Source select the
			// repository entry, combined with this camera's id.
			if (cameraModelDto != null)
			{
				var request = new GetCameraModelFromRepository(cameraModelDto.Id, cameraInfo.CameraId, cameraModelDto.Source);
				return await Mediator.Send(request).ConfigureAwait(true);
			}

			if(_calibratedCameras == null || _computedCameraModels == null)
			{
				throw new InvalidOperationException("Calibrated cameras must be specified at this point.");
			}

			// Find the computed calibration in _computedCameraModels that is associated with "cameraInfo".
			for(int i = 0; i < _calibratedCameras.Count; i++)
			{
				// _calibratedCameras and _computedCameraModels are parallel lists: the model for a
				// camera sits at the same index as the camera.
				if (Equals(cameraInfo, _calibratedCameras[i]))
				{
					return _computedCameraModels[i];	// IE Do not clone.
				}
			}

			// Reached when a camera has neither a stored model nor an entry among the calibrated
			// cameras.
			throw new InvalidOperationException("Calibration must be specified.");
		}

		#endregion


		#region ViewRequestable Overrides

		public override void Cleanup()
		{
			base.Cleanup();

			// Dropping the lists makes any later use fail with the Initialize() check until
			// Initialize is called again.
			_existingCameraModels = null;
			_calibratedCameras = null;
			_computedCameraModels = null;
		}

		#endregion
	}
}
