/*
 * Builds a new CameraGroupManager for each requested list of camera ids. It does so with a camera
 * library and player/recorder factory that are checked for null once, here. Validating the ids and
 * looking up the devices happen in the manager's constructor.
 */
using CameraLibrary.Common;
using CameraLibrary.Common.ImageSource.PlayerRecorder;
using System;
using System.Collections.Generic;

namespace Privenex.Domain.Cameras
{
	internal class CameraGroupManagerFactory : ICameraGroupManagerFactory
	{
		private readonly ICameraLibrary _cameraLibrary;
		private readonly IImagePlayerRecorderFactory _playerRecorderFactory;
		
		public CameraGroupManagerFactory(ICameraLibrary cameraLibrary, IImagePlayerRecorderFactory playerRecorderFactory)
		{
			_cameraLibrary = cameraLibrary ?? throw new ArgumentNullException(nameof(cameraLibrary));
			_playerRecorderFactory = playerRecorderFactory ?? throw new ArgumentNullException(nameof(playerRecorderFactory));
		}

		public ICameraGroupManager Create(IReadOnlyList<string> cameraIds)
		{
			return new CameraGroupManager(_cameraLibrary, _playerRecorderFactory, cameraIds);
		}
	}
}
