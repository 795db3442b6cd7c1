namespace GalriNor.Types.PolygonArea
{
	/// <summary>
	/// Type of a coverage generator — <see cref="CoverageGenerator2D"/>.
	/// </summary>
	public enum CoverageGeneratorType
	{
		/// <summary>
		/// Circles is 0 and thus the default value.
		/// </summary>
		Circles,
		Squares
	}
}
