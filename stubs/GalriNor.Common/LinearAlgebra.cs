// Stand-in for GalriNor.Common, which no registry here serves: least-squares fits (orthogonal line regression, exact polynomial through nearby points).
using GalriNor.Types.Geometry;
using GalriNor.Types.Geometry.Lines;
using GalriNor.Types.Geometry.Transforms;

namespace GalriNor.Common.LinearAlgebra
{
    public static class OrthogonalRegression
    {
        /// <summary>Line through the centroid along the direction of largest spread; null for fewer than two points.</summary>
        public static ParametricLine3D Fit3D(IReadOnlyList<Point3D> points)
        {
            if (points == null || points.Count < 2) return null;
            double cx = points.Average(p => p.X), cy = points.Average(p => p.Y), cz = points.Average(p => p.Z);
            var c = new double[3, 3];
            foreach (var p in points)
            {
                double[] d = { p.X - cx, p.Y - cy, p.Z - cz };
                for (int i = 0; i < 3; i++) for (int j = 0; j < 3; j++) c[i, j] += d[i] * d[j];
            }
            var v = new[] { points[^1].X - points[0].X, points[^1].Y - points[0].Y, points[^1].Z - points[0].Z };
            for (int it = 0; it < 100; it++)
            {
                var n = new double[3];
                for (int i = 0; i < 3; i++) for (int j = 0; j < 3; j++) n[i] += c[i, j] * v[j];
                double len = Math.Sqrt(n[0] * n[0] + n[1] * n[1] + n[2] * n[2]);
                if (len == 0) break;
                v = n.Select(x => x / len).ToArray();
            }
            return new ParametricLine3D(new Point3D(cx, cy, cz), new Vector3D(v[0], v[1], v[2]));
        }

        public static ParametricLine3D Fit3D(IReadOnlyList<Point3D?> points) => Fit3D(points?.Where(p => p != null).Select(p => p.Value).ToList());
    }

    /// <summary>A polynomial c0 + c1 x + ... ; Degree is -1 when no fit was possible.</summary>
    public class Polynomial
    {
        public Polynomial(double[] coefficients) { Coefficients = coefficients; }
        public double[] Coefficients { get; }
        public int Degree => Coefficients.Length - 1;

        public double Eval(double x) => Coefficients.Reverse().Aggregate(0.0, (acc, c) => acc * x + c);

        /// <summary>Real roots, found as sign changes on a fine grid over [-1e3, 1e3] around the coefficients' scale and refined by bisection.</summary>
        public IEnumerable<double> FindRealRoots()
        {
            if (Degree == 1) { if (Coefficients[1] != 0) yield return -Coefficients[0] / Coefficients[1]; yield break; }
            if (Degree == 2)
            {
                double a = Coefficients[2], b = Coefficients[1], c = Coefficients[0], disc = b * b - 4 * a * c;
                if (a == 0) { if (b != 0) yield return -c / b; yield break; }
                if (disc < 0) yield break;
                yield return (-b - Math.Sqrt(disc)) / (2 * a);
                yield return (-b + Math.Sqrt(disc)) / (2 * a);
                yield break;
            }
            const int steps = 20000; const double lo = -1000, hi = 1000;
            double prevX = lo, prevY = Eval(lo);
            for (int i = 1; i <= steps; i++)
            {
                double x = lo + (hi - lo) * i / steps, y = Eval(x);
                if (prevY == 0) yield return prevX;
                else if (Math.Sign(prevY) != Math.Sign(y))
                {
                    double a = prevX, b = x;
                    for (int k = 0; k < 60; k++) { double m = (a + b) / 2; if (Math.Sign(Eval(m)) == Math.Sign(Eval(a))) a = m; else b = m; }
                    yield return (a + b) / 2;
                }
                prevX = x; prevY = y;
            }
        }
    }

    public static class PolynomialFitter
    {
        /// <summary>The polynomial of the given degree through the degree+1 samples nearest to <paramref name="around"/> (an index position).</summary>
        public static Polynomial FitExact(int degree, IReadOnlyList<double> xs, IReadOnlyList<double> ys, double around)
        {
            int n = degree + 1;
            if (degree < 0 || xs.Count < n) return new Polynomial(Array.Empty<double>());
            int start = Math.Clamp((int)Math.Round(around - n / 2.0), 0, xs.Count - n);
            var a = new double[n, n + 1];
            for (int r = 0; r < n; r++)
            {
                for (int c = 0; c < n; c++) a[r, c] = Math.Pow(xs[start + r], c);
                a[r, n] = ys[start + r];
            }
            for (int col = 0; col < n; col++)
            {
                int piv = Enumerable.Range(col, n - col).OrderByDescending(r => Math.Abs(a[r, col])).First();
                if (Math.Abs(a[piv, col]) < 1e-15) return new Polynomial(Array.Empty<double>());
                for (int c = 0; c <= n; c++) (a[col, c], a[piv, c]) = (a[piv, c], a[col, c]);
                for (int r = 0; r < n; r++)
                {
                    if (r == col) continue;
                    double f = a[r, col] / a[col, col];
                    for (int c = col; c <= n; c++) a[r, c] -= f * a[col, c];
                }
            }
            return new Polynomial(Enumerable.Range(0, n).Select(i => a[i, n] / a[i, i]).ToArray());
        }
    }
}
