/*
 * Immutable value pair of two pixel points, with Pt0Px and Pt1Px set once by the constructor and
 * printed together as one bracketed pair.
 */
using System.Runtime.CompilerServices;
using GalriNor.Types.Geometry;

namespace GalriNor.Types.Calibration.Stereo3D
{
	/// <summary>A pair of associated image points in pixels.</summary>
	public readonly struct ImagePointPairPx
	{
		public readonly Point2D Pt0Px;
		public readonly Point2D Pt1Px;

		[MethodImpl(MethodImplOptions.AggressiveInlining)]
		public ImagePointPairPx(Point2D pt0Px, Point2D pt1Px)
		{
			Pt0Px = pt0Px;
			Pt1Px = pt1Px;
		}

		public override string ToString() => $"<{Pt0Px};{Pt1Px}>px";
	}
}
