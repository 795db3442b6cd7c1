using GalriNor.Types.Geometry.Transforms;
using JetBrains.Annotations;



namespace GalriNor.Types.Geometry.Transforms
{
	/// <summary>
	/// Defines an interface for mapping 2D points from source to destination space.
	/// </summary>
	/// <remarks>
	/// This interface has _no_ CloneShallow(Deep) method as the values are numerical.
	/// </remarks>
	public interface ITransform2D
	{
		/// <summary>Gets the x part of the derivative for the x coordinate.</summary>
		double Sx { get; }

		/// <summary>Gets the y part of the derivative for the x coordinate.</summary>
		double Sxy { get; }

		/// <summary>Gets the y part of the derivative for the y coordinate.</summary>
		double Sy { get; }

		/// <summary>Gets the x part of the derivative for the y coordinate.</summary>
		double Syx { get; }

		/// <summary>Gets the x translation part.</summary>
		double Tx { get; }

		/// <summary>Gets the y translation part.</summary>
		double Ty { get; }

		/// <summary>Gets the non-linear x transformation part (only fractional factors — does not contribute to the derivative or the second derivative).</summary>
		double Px { get; }

		/// <summary>Gets the non-linear y transformation part (only fractional factors — does not contribute to the derivative or the second derivative).</summary>
		double Py { get; }

		/// <summary>Gets a value indicating whether this instance is valid (not violating rules of point mapping combinations).</summary>
		bool IsValid { get; }

		/// <summary>Gets a value indicating whether this instance is considered to be a "pure translation".</summary>
		/// <value>True when the transformation only contains a translation and zero scale or non-linear parts.</value>
		bool IsPureTranslation { get; }

		//-//

		/// <summary>Gets the transformation derivative at the specified point.</summary>
		/// <returns>Transformation derivative.</returns>
		[Pure] Mat2D Derivatives(Point2D pt);

		/// <summary> Transforms the Point2D using the specified adjustment. </summary>
		[Pure] Point2D Map(Point2D pt);

		/// <summary>Gets the integral translation values for cases a simple clone with translation is required.</summary>
		/// <returns>Integral translation value or null - if any non-translational part is not constant zero.</returns>
		[Pure] Point2I? AsIntegralTranslation();
	}
}
