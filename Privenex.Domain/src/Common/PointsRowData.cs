/*
 * Holds one frame's optional 3D points together with its frame id and timestamp in seconds,
 * serialized by MessagePack under integer keys 0 to 2.
 */
using GalriNor.Types.Geometry;
using MessagePack;

namespace Privenex.Domain.Common
{
	[MessagePackObject]
	public class PointsRowData
	{
		[Key(0)]
		public long FrameId { get; }
		[Key(1)]
		public double TimeStampSec { get; }
		[Key(2)]
		public Point3D?[] Points { get; }

		public PointsRowData(long frameId, double timeStampSec, Point3D?[] points)
		{
			FrameId = frameId;
			TimeStampSec = timeStampSec;
			Points = points;
		}
	}
}
