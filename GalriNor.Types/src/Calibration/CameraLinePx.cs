using System.Runtime.CompilerServices;
using System.Runtime.Serialization;
using GalriNor.Types.Geometry;

namespace GalriNor.Types.Calibration
{
	/// <summary>
	/// A camera line between two camera points with a integer identification that can differ per line.
	/// </summary>
	[DataContract(Name = "CameraLinePx")]
	public readonly struct CameraLinePx
	{
		[DataMember(Name = "Pt0")] public readonly CameraPointPx Pt0;
		[DataMember(Name = "Pt1")] public readonly CameraPointPx Pt1;

		public CameraLinePx(CameraPointPx pt0, CameraPointPx pt1)
		{
			Pt0 = pt0;
			Pt1 = pt1;
		}

		/// <summary>
		/// Scales both endpoints. Camera index and mapping result are carried over by the point
		/// operator.
		/// </summary>
		[MethodImpl(MethodImplOptions.AggressiveInlining)]
		public static CameraLinePx operator *(CameraLinePx line, double scale) => new CameraLinePx(line.Pt0 * scale, line.Pt1 * scale);

		public override string ToString() => $"({Pt0}) -> ({Pt1})";
	}
}
