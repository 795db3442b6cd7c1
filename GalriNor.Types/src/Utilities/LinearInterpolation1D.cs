using System;
using System.Runtime.CompilerServices;
using JetBrains.Annotations;

namespace GalriNor.Types.Utilities
{
	/// <summary>
	/// Line through (X0,Y0) and (X1,Y1). X0 may be greater than X1; only a zero XRange is rejected.
	/// </summary>
	public class LinearInterpolation1D
	{
		/// <summary>
		/// double.Epsilon is the smallest positive double, so CheckRange only rejects a range of
		/// exactly zero.
		/// </summary>
		public const double MinRange = double.Epsilon;

		public double X0 { get; }
		public double X1 { get; }
		public double XRange => this.X1 - this.X0;

		public double Y0 { get; }
		public double Y1 { get; }
		public double YRange => this.Y1 - this.Y0;

		public double LinearSlope => this.YRange / this.XRange;

		public LinearInterpolation1D(double x0, double x1, double y0, double y1)
		{
			this.X0 = x0;
			this.X1 = x1;
			this.Y0 = y0;
			this.Y1 = y1;

			CheckRange(this.XRange);
		}

		[MethodImpl(MethodImplOptions.AggressiveInlining)]
		public double GetY(double x)
		{
			// Also extrapolates outside [X0;X1]. With X 0..2 and Y 10..20, GetY(1) is 15 and
			// GetY(3) is 25.
			return this.Y0 + (x - this.X0) * this.LinearSlope;
		}

		/// <param name="v">Should be inside [v0;v1]</param>
		/// <returns>Weight = (v1 - v) / (v1 - v0) of <paramref name="v0"/>; (1 - w) = (v - v0) / (v1 - v0) of <paramref name="v1"/></returns>
		[PureAttribute]
		public static double GetWeight(double v0, double v1, double v)
		{
			var range = v1 - v0;
			CheckRange(range);

			// Both directions are accepted. For v0=4, v1=2, v=3 the range is -2 and the weight is
			// (2-3)/-2 = 0.5.
			if ((range > 0 && v0 <= v && v <= v1) ||
			    (range < 0 && v1 <= v && v <= v0))
				return (v1 - v) / range;

			throw new ArgumentOutOfRangeException(nameof(v), $"Value {v} must be inside the range of [{v0};{v1}].");
		}

		/// <param name="v">Does not have to be inside [0;1] for <paramref name="v0"/> -> <paramref name="v1"/>.</param>
		/// <returns>Weight = (v1 - v) / (v1 - v0) of <paramref name="v0"/>; (1 - w) = (v - v0) / (v1 - v0) of <paramref name="v1"/></returns>
		[PureAttribute]
		public static double GetWeightUnconstrained(double v0, double v1, double v)
		{
			var range = v1 - v0;
			CheckRange(range);
			// Outside the range the weight leaves [0;1]. For v0=0, v1=1, v=2 it is -1.
			return (v1 - v) / range;
		}

		[MethodImpl(MethodImplOptions.AggressiveInlining)]
		private static void CheckRange(double range)
		{
			if (Math.Abs(range) < MinRange)
				throw new ArgumentOutOfRangeException(nameof(XRange), $"Must be at least {MinRange} but is {range}.");
		}
	}
}
