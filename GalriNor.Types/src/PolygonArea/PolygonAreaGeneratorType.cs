using System.Runtime.Serialization;


namespace GalriNor.Types.PolygonArea
{
	/// <summary>
	/// Polygon computation generators to indicate how to split a polygon area
	/// into sub-triangles for which points should be generated.
	/// </summary>
	[DataContract(Name = "PolygonAreaGeneratorType", Namespace = "")]
	public enum PolygonAreaGeneratorType
	{
		/// <summary>All triangles that were originally delivered by the Triangle library are used.</summary>
		[EnumMember(Value = "TriangulatedTriangles")] TriangulatedTriangles = 0,

		/// <summary>
		/// A circle is placed in all indirectly and directly connecting triangles,
		/// counting inner points to any unlimited circle's perimeter (connected triangle corner)
		/// through connecting straight lines - including the straight lines connecting the circles themselves forming a circular order.
		/// Triangles are then split to the number of circle perimeter-to-perimeter connections,
		/// with the centers of each —remaining— circle returning the baricenter of each created sub-triangle (which circular).
		/// </summary>
		[EnumMember(Value = "InnerRegularEquilateralTriangles")] InnerRegularEquilateralTriangles = 1,

		/// <summary>
		/// Same as <see cref="InnerRegularEquilateralTriangles"/>, but splitting is performed using right angles from each corner — resulting in non-circular sub-triangles.
		/// Higher precision [compared to the related <see cref="InnerRegularEquilateralTriangles"/> variant] seem to be possible due to angles being exactly 90 degrees.
		/// </summary>
		[EnumMember(Value = "InnerRegularRightAngledTriangles")] InnerRegularRightAngledTriangles = 2,

		/// <summary>
		/// Same as <see cref="InnerRegularEquilateralTriangles"/>, but no split generators are used
		/// for triangles directly connected to a polygon area perimeter vertex (number of such triangles depends on the actual shape of the polygon).
		/// Highest precision seem to be possible with this variant, since boundary vertices define the polygon area boundary.
		/// </summary>
		[EnumMember(Value = "NoBoundaryRegularEquilateralTriangles")] NoBoundaryRegularEquilateralTriangles = 3,

		/// <summary>
		/// Same as <see cref="NoBoundaryRegularEquilateralTriangles"/>, but splitting is performed using right angles from each corner — resulting in non-circular sub-triangles.
		/// Highest precision seem to be possible with this variant, since boundary vertices define the polygon area boundary and angles are exactly 90 degrees.
		/// </summary>
		[EnumMember(Value = "NoBoundaryRegularRightAngledTriangles")] NoBoundaryRegularRightAngledTriangles = 4,
	}
}
