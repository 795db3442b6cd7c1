/*
 * Builds a dynamic recorder group for the given camera ids. It looks up each id among the
 * library's dynamic-capable devices, closes any device that is open, and asks the device for its
 * recorder in the order the ids were given.
 */
using CameraLibrary.Common;
using CameraLibrary.Common.Devices;
using CameraLibrary.Common.Dynamic;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Privenex.Domain.Cameras
{
	internal class DynamicRecorderGroupFactory : IDynamicRecorderGroupFactory
	{
		private readonly ICameraLibrary _cameraLibrary;
		
		public DynamicRecorderGroupFactory(ICameraLibrary cameraLibrary)
		{
			_cameraLibrary = cameraLibrary;
		}

		public DynamicRecorderGroup Create(IReadOnlyList<string> cameraIds)
		{
			// An empty list throws. Non-dynamic devices are excluded by the OfType filter, so
			// their ids are reported as not found.
			if (cameraIds.Count == 0)
			{
				throw new ArgumentException("At least one camera is required.");
			}
			
			var dynamicRecordings = new IDynamicRecorder[cameraIds.Count];

			// First make sure that all the cameras are in the same state
			for (int i = 0; i < cameraIds.Count; i++)
			{
				string cameraId = cameraIds[i];

				IDynamicCameraDevice cameraDevice = _cameraLibrary.AvailableCameras.OfType<IDynamicCameraDevice>().FirstOrDefault(c => c.Id == cameraId)
					?? throw new InvalidOperationException($"The camera '{cameraId}' has not been found, cannot open.");

				// Devices are closed one by one as the loop goes. If an id later in the list is
				// missing, the earlier devices are already closed when the exception is thrown.
				if (cameraDevice.IsOpen)
				{
					cameraDevice.Close();
				}

				dynamicRecordings[i] = cameraDevice.CreateDynamicRecorder();
			}

			return new DynamicRecorderGroup(dynamicRecordings);
		}
	}
}
