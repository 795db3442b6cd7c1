using System.Collections.Generic;
using JetBrains.Annotations;

namespace GalriNor.Types.Utilities
{
	/// <summary>Specifies the method to be used by an Interpolator</summary>
	public interface IInterpolationProvider
	{
		/// <summary>Computes the interpolated value at the same domain time value as the specified input argument.</summary>
		/// <param name="xValues">The x-value (domain/time) list.</param>
		/// <param name="yValues">The y-value (domain sample) list.</param>
		/// <param name="x">New x-value in range of the provided argument list.</param>
		/// <returns>Interpolated result at specified <paramref name="x"/> time value based on the provided lists.</returns>
		[Pure] double InterpolateValue(IReadOnlyList<double> xValues, IEnumerable<double> yValues, double x);
	}
}
