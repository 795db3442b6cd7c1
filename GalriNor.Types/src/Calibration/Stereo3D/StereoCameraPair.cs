using System;
using JetBrains.Annotations;


namespace GalriNor.Types.Calibration.Stereo3D
{
	/// <summary>
	/// Immutable pair of camera IDs.
	/// </summary>
	public readonly struct StereoCameraPair
	{
		/// <summary>
		/// The first camera's ID.
		/// </summary>
		public string CameraId0 { get; }

		/// <summary>
		/// The second camera's ID.
		/// </summary>
		public string CameraId1 { get; }

		public StereoCameraPair(string cameraId0, string cameraId1)
		{
			// This check runs before the null checks, so two null ids throw ArgumentException, not
			// ArgumentNullException.
			if (cameraId0 == cameraId1)
				throw new ArgumentException("Camera IDs must differ.");

			CameraId0 = cameraId0 ?? throw new ArgumentNullException(nameof(cameraId0));
			CameraId1 = cameraId1 ?? throw new ArgumentNullException(nameof(cameraId1));
		}

		public bool IsCamera0NonTrackable { get; }

		public bool IsCamera1NonTrackable { get; }

		/// <summary>
		/// A pair that also records, per camera, whether it is non-trackable (e.g. a thermal camera).
		/// </summary>
		public StereoCameraPair(string cameraId0, string cameraId1, bool isCamera0NonTrackable, bool isCamera1NonTrackable)
			: this(cameraId0, cameraId1)
		{
			IsCamera0NonTrackable = isCamera0NonTrackable;
			IsCamera1NonTrackable = isCamera1NonTrackable;
		}

		/// <summary>
		/// Returns a new array each call with the first camera first. The mapper's unique index
		/// order depends on this.
		/// </summary>
		[Pure] public string[] GetCameraIds() => new[] { CameraId0, CameraId1 };
	}
}
