using System;
using System.Runtime.Serialization;
using GalriNor.Types.ApproximateEquality;
using GalriNor.Types.Utilities;
using JetBrains.Annotations;

namespace GalriNor.Types.Geometry.Transforms
{
	/// <summary>
	/// Rotation using axis and rotAngle representation.
	/// Rot = AngleAxisDouble(<see cref="Angle" />, <see cref="Axis" />)
	/// </summary>
	[Serializable]
	[DataContract(Namespace = "")]
	public readonly struct AxisAngle : IApproxEquatable<AxisAngle>
	{
		/// <summary>
		/// Unit length rotAngle axis.
		/// </summary>
		[DataMember(Name = "Axis", IsRequired = true)]
		public readonly Vector3D Axis;

		/// <summary>
		/// Rotation rotAngle in radians. In range <c>[0, 2 * PI]</c>.
		/// </summary>
		[DataMember(Name = "Angle", IsRequired = true)]
		public readonly double Angle;

		/// <summary>
		/// Whether the current rotation is identity.
		/// </summary>
		public bool IsIdentity => Angle < float.Epsilon;

		/// <summary>
		/// Private so instances come only from Create or other factories that keep the canonical
		/// form: unit axis, angle in [0, PI].
		/// </summary>
		private AxisAngle(Vector3D axis1, double angle1)
		{
			Axis = axis1;
			Angle = angle1;
		}

		/// <summary>
		/// Creates the instance ensuring canonical row of the instance.
		/// </summary>
		/// <param name="axis">Rotation axis.</param>
		/// <param name="angleRad">Rotation rotAngle. zero or positive.</param>
		[Pure]
		public static AxisAngle Create(Vector3D axis, double angleRad)
		{
			// The axis is normalized so Rodrigues vectors and MapVector can rely on unit length.
			var unitAxis = axis.GetNormalizedVector();
			var rotAngle = angleRad.NormalizeAngleRadTo2Pi();
			// Angles above PI are folded into the other half-turn by flipping the axis; for
			// example 270° about +Z becomes 90° about -Z. After this step Angle stays in [0, PI].
			if (rotAngle > Math.PI)
			{
				rotAngle = 2.0d * Math.PI - rotAngle;
				unitAxis = -unitAxis;
			}

			return new AxisAngle(unitAxis, rotAngle);
		}

		/// <summary>
		/// Computes the shortest rotation for the two vectors.
		/// </summary>
		/// <param name="v0">First (left) unit vector.</param>
		/// <param name="v1">Second (right) unit vector.</param>
		/// <returns>
		/// Null if the unit vectors are antipolar.
		/// </returns>
		[Pure]
		public static AxisAngle? ForVectorRotation(UVector3D v0, UVector3D v1)
		{
			// The cross product's direction is the rotation axis, and its length is the sine of
			// the angle between the unit vectors.
			var crossProduct = v0.Vec3.Cross(v1.Vec3);
			var dotProduct = v0.Dot(v1);

			// The two vectors are collinear (or one of them is zero vector).
			if (crossProduct.Length < 1e-12)
				return dotProduct > 0.0d
					? Identity
					: null;

			// Acos of the dot product gives the angle in [0, PI], so Create needs no folding here.
			var angle = Math.Acos(dotProduct);

			// The unnormalized cross product is enough because Create normalizes it.
			return Create(crossProduct, angle);
		}

		/// <summary>
		/// Provides rotation with inverted direction.
		/// </summary>
		[Pure]
		public AxisAngle Invert() => new AxisAngle(-Axis, Angle);

		/// <summary>
		/// Reconstructs rotation from Rodrigues three-vector form.
		/// </summary>
		[Pure]
		public static AxisAngle FromRodriguesVector(Vector3D v)
		{
			// The vector's length is the angle and its direction is the axis.
			var magnitude = v.Length;

			return magnitude < float.Epsilon
				? Identity
				: Create(v, magnitude);
		}

		/// <summary>
		/// Provides rotation Rodrigues three-vector form.
		/// </summary>
		[Pure]
		public Vector3D ToRodriguesVector()
			=> Axis * Angle;

		/// <summary>
		/// Maps vector by the rotation.
		/// </summary>
		[Pure]
		public Vector3D MapVector(Vector3D v)
		{
			// https://en.wikipedia.org/wiki/Rodrigues%27_rotation_formula
			var sin = Math.Sin(Angle);
			// MapVector relies on Axis being unit length, which Create guarantees.
			var cos = Math.Cos(Angle);
			return v * cos
			       + Axis.Cross(v) * sin
			       + Axis * Axis.Dot(v) * (1.0d - cos);
		}

		/// <inheritdoc />
		[Pure]
		public bool AlmostEqual(AxisAngle other, double eps)
		{
			// Two identity rotations are equal whatever their axes, since the axis has no meaning
			// at angle zero.
			if (IsIdentity && other.IsIdentity) return true;
			if (IsIdentity || other.IsIdentity) return Math.Abs(Angle - other.Angle) <= eps;
			if (Math.Abs(Angle - other.Angle) > eps) return false;

			// For unit axes the dot product is the cosine between them; 1 means the same
			// direction.
			var cos = Axis.Dot(other.Axis);
			if (Math.Abs(cos - 1.0d) < eps) return true;
			// Near PI, a rotation about -axis equals one about +axis, so opposite axes also count
			// as equal.
			if (Math.PI - Angle < eps && Math.Abs(cos + 1.0d) < eps) return true;

			return false;
		}

		/// <inheritdoc />
		public override string ToString()
			=> $@"UnitAxis={Axis} Angle={Angle.RadToDeg():F3}°";

		/// <summary>
		/// At angle zero the axis is arbitrary; UnitX gives a fixed unit axis.
		/// </summary>
		public static readonly AxisAngle Identity = new AxisAngle(Vector3D.UnitX, 0.0d);
	}
}
