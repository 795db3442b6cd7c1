/*
 * Lets data contract serialization handle the two affine transforms and the perspective transform
 * through surrogate classes. GetSurrogateType names the contract type, GetObjectToSerialize wraps
 * the value in it, and GetDeserializedObject turns it back; any other type passes through
 * unchanged.
 */
using System;
using GalriNor.Types.Utilities;
using JetBrains.Annotations;

namespace GalriNor.Types.Geometry.Transforms
{
	/// <summary>
	/// Serialization support for transform extension only.
	/// </summary>
	public class LinAlgSurrogateProvider : System.Runtime.Serialization.ISerializationSurrogateProvider
	{
		/// <summary>
		/// The constructor is private, so callers register this shared instance.
		/// </summary>
		public static readonly LinAlgSurrogateProvider Instance = new LinAlgSurrogateProvider();

		private LinAlgSurrogateProvider()
		{
		}

		/// <inheritdoc />
		public Type GetSurrogateType(Type type)
		{
			if (typeof(AffineTransform2D).IsAssignableFrom(type))
				return typeof(AffineTransform2DSurrogate);
			if (typeof(PerspectiveTransform2D).IsAssignableFrom(type))
				return typeof(PerspectiveTransform2DSurrogate);
			if (typeof(AffineTransform3D).IsAssignableFrom(type))
				return typeof(AffineTransform3DSurrogate);

			// Returning the type itself tells the serializer to handle it directly.
			return type;
		}

		/// <inheritdoc />
		public object GetObjectToSerialize(object obj, Type targetType)
		{
			switch (obj)
			{
				// The surrogates store the coefficients as a flat row-major array.
				case AffineTransform2D transform2d:
					return new AffineTransform2DSurrogate(transform2d);
				case PerspectiveTransform2D transformPersp2d:
					return new PerspectiveTransform2DSurrogate(transformPersp2d);
				case AffineTransform3D transform3d:
					return new AffineTransform3DSurrogate(transform3d);
				default:
					return obj;
			}
		}

		/// <inheritdoc />
		public object GetDeserializedObject(object obj, Type targetType)
		{
			switch (obj)
			{
				case AffineTransform2DSurrogate surrogateA2d:
					return surrogateA2d.ToAffineTransform2D();
				case PerspectiveTransform2DSurrogate surrogateP2d:
					return surrogateP2d.ToPerspectiveTransform2D();
				case AffineTransform3DSurrogate surrogateA3d:
					// Builds an AffineTransform3D from twelve values, throwing if the array is
					// null or has another length.
					return surrogateA3d.ToAffineTransform2D();
			}

			return obj;
		}
	}
}
