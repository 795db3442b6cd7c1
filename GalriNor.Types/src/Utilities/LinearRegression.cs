/*
 * Fits straight lines to 2D points or to series of numbers by least squares. Each fit first takes
 * the means of the coordinates, then sums the squared and cross deviations from them. The fits
 * differ in which error they minimise and in how they return the line: as ax+by+c=0, in Hesse
 * form, or as a (c0, c1) pair that Eval turns into y = c0 + c1 * x. The methods share no state.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;
using GalriNor.Types.Geometry;
using GalriNor.Types.Geometry.Lines;
using JetBrains.Annotations;
using Math = System.Math;

namespace GalriNor.Types.Utilities
{
	public static class LinearRegression
	{
		/// <summary>ax+by+c=0</summary>
		[PureAttribute]
		public static ImplicitLine2D FitAny(IReadOnlyCollection<Point2D> pts)
		{
			if (pts.Count < 2)
				throw new ArgumentOutOfRangeException(nameof(pts.Count));

			var mx = 0.0;
			var my = 0.0;
			foreach (var pt in pts)
			{
				mx += pt.X;
				my += pt.Y;
			}
			mx /= pts.Count;
			my /= pts.Count;

			var sxx = 0.0;
			var sxy = 0.0;
			var syy = 0.0;
			foreach (var pt in pts)
			{
				var dx = pt.X - mx;
				var dy = pt.Y - my;
				sxx += dx * dx;
				sxy += dx * dy;
				syy += dy * dy;
			}

			// Regresses along the axis with the larger spread, so nearly vertical point sets still
			// give a finite coefficient: m*x - y + c = 0 here, or -x + invM*y + c = 0 below.
			if (sxx >= syy)
			{
				var m = sxy / sxx;
				var c = my - m * mx;
				return new ImplicitLine2D(m, -1, c);
			}

			{
				var invM = sxy / syy;
				var c = mx - invM * my;
				return new ImplicitLine2D(-1, invM, c);
			}
		}

		[PureAttribute]
		public static HesseLine2D FitGeometric(IReadOnlyCollection<Point2D> pts)
		{
			if (pts.Count < 2)
				throw new ArgumentOutOfRangeException(nameof(pts.Count), "At least 2 points are needed.");

			var mx = 0.0;
			var my = 0.0;
			foreach (var pt in pts)
			{
				mx += pt.X;
				my += pt.Y;
			}
			mx /= pts.Count;
			my /= pts.Count;

			var Sxx = 0.0;
			var Sxy = 0.0;
			var Syy = 0.0;
			foreach (var pt in pts)
			{
				var dx = pt.X - mx;
				var dy = pt.Y - my;
				Sxx += dx * dx;
				Sxy += dx * dy;
				Syy += dy * dy;
			}

			var D = Syy - Sxx;
			var E = Sxy;

			// Equal spreads with no correlation leave the direction undetermined. For (0,0) and
			// (2,0): mx=1, Sxx=2, Syy=0, D=-2, E=0, term=2, v=atan2(-4,0)=-π/2, p=0, which is the
			// normal of the line y=0.
			if (D == 0 && E == 0)
			{
				return null;
			}

			var term = Math.Sqrt(D * D + 4 * E * E);
			var v = Math.Atan2(D - term, 2 * E);

			var p = mx * Math.Cos(v) + my * Math.Sin(v);
			return new HesseLine2D(p, v);
		}

		/// <summary>y = c0 + c1 * x</summary>
		/// <returns>(c0, c1)</returns>
		[PureAttribute]
		public static (double c0, double c1) FitOrthogonal(IReadOnlyCollection<Point2D> pts)
		{
			if (pts.Count < 2)
				throw new ArgumentOutOfRangeException(nameof(pts.Count), "At least 2 points are needed.");

			var mx = 0.0;
			var my = 0.0;
			foreach (var pt in pts)
			{
				mx += pt.X;
				my += pt.Y;
			}

			mx /= pts.Count;
			my /= pts.Count;

			var sxx = 0.0;
			var sxy = 0.0;
			var syy = 0.0;
			foreach (var pt in pts)
			{
				var dx = pt.X - mx;
				var dy = pt.Y - my;

				sxx += dx * dx;
				sxy += dx * dy;
				syy += dy * dy;
			}
			sxx /= pts.Count-1;
			sxy /= pts.Count-1;
			syy /= pts.Count-1;

			// Minimises perpendicular distances, and the division by n-1 cancels in this ratio.
			// For (0,0), (1,1), (2,2) all three sums are 1, so the slope is (0+2)/2 = 1 and c0 = 1
			// - 1 = 0.
			var slopeSquare = (syy - 1 * sxx + Math.Sqrt(Math.Pow(syy - 1 * sxx, 2) + 4 * sxy * sxy)) / (2 * sxy);
			return (my - slopeSquare * mx, slopeSquare);
		}

		[PureAttribute, MethodImpl(MethodImplOptions.AggressiveInlining)]
		public static double Eval((double c0, double c1) coeffs, double x)
		{
			return coeffs.c0 + coeffs.c1 * x;
		}

		/// <summary>y = c0 + c1 * x</summary>
		/// <returns>(c0, c1)</returns>
		[PureAttribute]
		public static (double c0, double c1) Fit(IReadOnlyList<double> xs, IReadOnlyList<double> ys)
		{
			if (xs.Count != ys.Count)
				throw new ArgumentException("Counts do not match.", nameof(xs.Count));

			switch (xs.Count)
			{
				case 0:
					throw new ArgumentOutOfRangeException(nameof(xs.Count));
				// A single point gives a flat line through it. For xs {0,1,2} and ys {1,3,5}:
				// mx=1, my=3, sxx=2, sxy=4, so c1=2 and c0=1.
				case 1:
					return (ys[0], 0);
				default:
					var mx = 0.0;
					var my = 0.0;
					for (var i = 0; i < xs.Count; i++)
					{
						mx += xs[i];
						my += ys[i];
					}

					mx /= xs.Count;
					my /= ys.Count;

					var sxx = 0.0;
					var sxy = 0.0;
					for (var i = 0; i < xs.Count; i++)
					{
						var dx = xs[i] - mx;
						var dy = ys[i] - my;

						sxx += dx * dx;
						sxy += dx * dy;
					}

					var c1 = sxy / sxx;
					return (my - c1 * mx, c1);
			}
		}

		[PureAttribute]
		public static (double c0, double c1)? Fit1(IReadOnlyList<double?> ys, IReadOnlyCollection<int> excludeIndexes = null)
		{
			// The x of each value is its index, and null values and excluded indexes are skipped
			// in both passes. With one point, my is still the undivided sum, which is that single
			// value. For ys {null, 2, 4} the points are (1,2) and (2,4): mx=1.5, my=3, sxy=1,
			// sxx=0.5, giving (0, 2).
			var n = ys.Count;
			var mx = 0.0;
			var my = 0.0;
			var c = 0;

			for (var i = 0; i < n; i++)
			{
				var y = ys[i];
				if (!y.HasValue)
					continue;
				if (excludeIndexes != null && excludeIndexes.Contains(i))
					continue;

				mx += i;
				my += y.Value;
				c++;
			}

			switch (c)
			{
				case 0:
					return null;
				case 1:
					return (my, 0);
				default:
					mx /= c;
					my /= c;

					var sxy = 0.0;
					var sxx = 0.0;
					for (var i = 0; i < n; i++)
					{
						var y = ys[i];
						if (!y.HasValue)
							continue;
						if (excludeIndexes != null && excludeIndexes.Contains(i))
							continue;

						var dx = i - mx;
						sxy += dx * (y.Value - my);
						sxx += dx * dx;
					}

					var c1 = sxy / sxx;
					return (my - c1 * mx, c1);
			}
		}
	}
}
