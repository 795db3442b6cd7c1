/*
 * Builds a display coordinate mapper for a method. A 2D method gets the standard 2D mapper and
 * ignores the images, while a 3D method needs a MethodConfig3D. For 3D, the given camera images
 * are wrapped as the stereo camera accessor, so correspondence search runs on those images.
 */
using Privenex.Application.Cameras.Services;
using Privenex.Domain.Methods;
using Privenex.Domain.Methods.ValueConverters;
using GalriNor.Types.Calibration;
using GalriNor.Types.Grid;
using GalriNor.Types.Utilities;

namespace Privenex.Application.Common.Services
{
	public class FixedDisplayCoordinatesMapperFactory : IFixedDisplayCoordinatesMapperFactory
	{
		public IDisplayCoordinatesMapper Create(Method method, RetainableList<CameraImageB> images)
		{
			return CreateStatic(method, images);
		}

		private static IDisplayCoordinatesMapper CreateStatic(Method method, RetainableList<CameraImageB> images)
		{
			if (!method.Is3D)
			{
				return DisplayCoordinatesMapperFactory.Create2D(method);
			}

			var methodConfig3D = method.MethodConfig as MethodConfig3D;
			// Without a 3D configuration no 3D mapper can be built, so this throws
			// InvalidOperationException.
			if (methodConfig3D == null) throw new System.InvalidOperationException("MethodConfig3D is required.");

			var joinedMapper = method.CreateJoinedMapper3D();
			// The wrapper binds the joined mapper to the supplied images for use as the camera
			// accessor.
			var wrapper = new FixedStereoCameraAccessor(joinedMapper, images);

			return DisplayCoordinatesMapperFactory.Create3D(methodConfig3D, joinedMapper, wrapper);
		}
	}
}
