/*
 * Pairs a function f(x, y) with a primitive F whose mixed derivative ∂²F/∂x∂y is f, so an integral
 * over an axis-aligned rectangle comes from F at its four corners. IntegrateArea applies that
 * rule, and GetAverageValue divides the integral over a square centred on a point by the square's
 * area.
 */
using System;
using GalriNor.Types.Geometry;
using JetBrains.Annotations;

namespace GalriNor.Types.Utilities
{
	public class MathFunction2D
	{
		public Func<Point2D, double> Func { get; }
		public Func<Point2D, double, double> PrimitiveFunc { get; }

		public MathFunction2D(Func<Point2D, double> func, Func<Point2D, double, double> primitiveFunc)
		{
			this.Func = func ?? throw new ArgumentNullException(nameof(func));
			this.PrimitiveFunc = primitiveFunc ?? throw new ArgumentNullException(nameof(primitiveFunc));
		}

		public double IntegrateArea(Point2D minPt, Point2D maxPt)
		{
			if (minPt.X >= maxPt.X)
				throw new ArgumentOutOfRangeException();
			if (minPt.Y >= maxPt.Y)
				throw new ArgumentOutOfRangeException();

			// Inclusion-exclusion over the corners, with constant 0. For x²+4y on [0,1]×[0,1] only
			// F(1,1) = 1/3 + 2 is non-zero, giving 7/3.
			return this.PrimitiveFunc(new Point2D(maxPt.X, maxPt.Y), 0)
			       + this.PrimitiveFunc(new Point2D(minPt.X, minPt.Y), 0)
			       - this.PrimitiveFunc(new Point2D(minPt.X, maxPt.Y), 0)
			       - this.PrimitiveFunc(new Point2D(maxPt.X, minPt.Y), 0);
		}
		
		public double GetAverageValue(Point2D pt, double size)
		{
			if (size <= 0)
				throw new ArgumentOutOfRangeException(nameof(size));
			
			var sizeHalf = size / 2;
			// With size 2 at (0,0), this integrates over (-1,-1) to (1,1) and divides by 4.
			return this.IntegrateArea(new Point2D(pt.X - sizeHalf, pt.Y - sizeHalf), new Point2D(pt.X + sizeHalf, pt.Y + sizeHalf)) / (size * size);
		}


		#region Implementations

		internal static MathFunction2D CreateXxPlus4Y()
		{
			return new MathFunction2D(pt => pt.X * pt.X + 4 * pt.Y,
				(pt, c) => c * pt.Y + pt.X * pt.X * pt.X * pt.Y / 3 + 2 * pt.X * pt.Y * pt.Y + c
				);
		}

		internal static MathFunction2D CreateWavy()
		{
			double Fn(Point2D pt)
			{
				return 0.72 * Math.Sin(pt.X) * Math.Sin(pt.Y) +
				       0.61 * Math.Sin(1.22 * pt.X + 0.51) * Math.Sin(1.03 * pt.Y - 0.49) +
				       0.23 * Math.Sin(1.98 * pt.X - 1.11) * Math.Sin(2.12 * pt.Y - 0.78);
			}

			double PrimFn(Point2D pt, double c)
			{
				// The factor of each cos·cos term is the amplitude of its sine term divided by its
				// two frequencies, e.g. 0.61/(1.22·1.03).
				return c * pt.Y + 0.72 * Math.Cos(pt.X) * Math.Cos(pt.Y) + c
				       + c * pt.Y + 0.4854368932038835 * Math.Cos(0.51 + 1.22 * pt.X) * Math.Cos(-0.49 + 1.03 * pt.Y) + c
				       + c * pt.Y + 0.05479321517057366 * Math.Cos(-1.11 + 1.98 * pt.X) * Math.Cos(-0.78 + 2.12 * pt.Y) + c;
			}

			return new MathFunction2D(Fn, PrimFn);
		}

		#endregion
	}
}
