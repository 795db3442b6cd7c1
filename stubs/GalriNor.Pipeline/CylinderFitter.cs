// Stand-in for GalriNor.Pipeline, which no registry here serves: fitting a cylinder to 3D surface points - clusters by a gap, a first estimate from the quadratic surface of the points (axis along its flat direction, radius from its curvature), refined by a least-squares circle fit across the axis.
using GalriNor.Calibration.StereoMatching.Curves;
using GalriNor.Types.Geometry;
using GalriNor.Types.Geometry.Transforms;

namespace GalriNor.Pipeline.FitShapes
{
    public enum Solution { Ok, Error }

    public class FitResult
    {
        public FitResult(Solution code) { Code = code; }
        public Solution Code { get; }
    }

    public static class CylinderFitter
    {
        /// <summary>Indices (ascending) of the largest group of points linked by steps of at most <paramref name="minGap"/>.</summary>
        public static List<int> GetLargestCluster(Point3D[] points, double minGap)
        {
            var parent = Enumerable.Range(0, points.Length).ToArray();
            int Find(int i) => parent[i] == i ? i : parent[i] = Find(parent[i]);
            for (int i = 0; i < points.Length; i++)
                for (int j = i + 1; j < points.Length; j++)
                    if (points[i].DistanceTo(points[j]) <= minGap)
                        parent[Find(i)] = Find(j);
            return Enumerable.Range(0, points.Length).GroupBy(Find).OrderByDescending(g => g.Count()).FirstOrDefault()?.OrderBy(i => i).ToList() ?? new List<int>();
        }

        /// <summary>
        /// In the frame of the points' principal directions, fits depth w = a u² + b uv + c v² + d u + e v + f: the axis lies
        /// along the direction of least curvature, the radius is one over the largest curvature unless given. Null when flat.
        /// </summary>
        public static InfiniteCylinder3D EstimateUsingPolynomial(Point3D[] points, double? radius)
        {
            if (points.Length < 6) return null;
            var m = new Vector3D(points.Average(p => p.X), points.Average(p => p.Y), points.Average(p => p.Z));
            var cov = new double[3, 3];
            foreach (var p in points)
            {
                var d = (Vector3D)p - m;
                for (int r = 0; r < 3; r++) for (int c = 0; c < 3; c++) cov[r, c] += d[r] * d[c];
            }
            var (_, axes) = Eigen(cov);
            Vector3D e1 = axes[0], e2 = axes[1], e3 = axes[2];
            var rows = points.Select(p => { var d = (Vector3D)p - m; double u = d.Dot(e1), v = d.Dot(e2); return (x: new[] { u * u, u * v, v * v, u, v, 1 }, w: d.Dot(e3)); }).ToArray();
            var k = LeastSquares(rows.Select(r => r.x).ToArray(), rows.Select(r => r.w).ToArray());
            if (k == null) return null;
            // Hessian [[2a, b], [b, 2c]]: its larger eigenvalue (by size) is the curvature across the axis.
            double ha = 2 * k[0], hb = k[1], hc = 2 * k[2], mean = (ha + hc) / 2, diff = Math.Sqrt((ha - hc) * (ha - hc) / 4 + hb * hb);
            double kappa = Math.Abs(mean + diff) >= Math.Abs(mean - diff) ? mean + diff : mean - diff;
            if (!(Math.Abs(kappa) > 1e-9)) return null;
            // Eigenvector of kappa is the cross direction; the axis is perpendicular to it in the (u, v) plane.
            var cross = Math.Abs(hb) > 1e-12 ? (kappa - hc, hb) : (Math.Abs(kappa - ha) < Math.Abs(kappa - hc) ? (1.0, 0.0) : (0.0, 1.0));
            var axis = (e1 * -cross.Item2 + e2 * cross.Item1).GetNormalizedVector();
            double r0 = radius ?? 1 / Math.Abs(kappa);
            var normal = (e1 * -k[3] + e2 * -k[4] + e3).GetNormalizedVector();
            var surface = m + e3 * k[5];
            var centre = surface + normal * (Math.Sign(kappa) * r0);
            return new InfiniteCylinder3D(new Point3D(centre.X, centre.Y, centre.Z), UVector3D.From(axis), r0);
        }

        /// <summary>
        /// Gauss-Newton circle fit of the points seen along the axis: moves the axis across itself and, unless the
        /// radius is fixed, changes the radius. Error when it does not settle to finite values.
        /// </summary>
        public static FitResult Optimize(ref InfiniteCylinder3D cylinder, Point3D[] points, bool radiusFixed)
        {
            var z = cylinder.ZAxis.Vec3;
            var x = z.GetOrthogonal().GetNormalizedVector();
            var y = z.Cross(x);
            var p0 = (Vector3D)cylinder.P0;
            var pts = points.Select(p => { var d = (Vector3D)p - p0; return (u: d.Dot(x), v: d.Dot(y)); }).ToArray();
            double cu = 0, cv = 0, r = cylinder.Radius;
            for (int it = 0; it < 50; it++)
            {
                var jac = new List<double[]>(); var res = new List<double>();
                foreach (var (u, v) in pts)
                {
                    double dist = Math.Sqrt((u - cu) * (u - cu) + (v - cv) * (v - cv));
                    if (dist < 1e-12) continue;
                    jac.Add(radiusFixed ? new[] { (u - cu) / dist, (v - cv) / dist } : new[] { (u - cu) / dist, (v - cv) / dist, 1 });
                    res.Add(dist - r);
                }
                var step = LeastSquares(jac.ToArray(), res.ToArray());
                if (step == null) return new FitResult(Solution.Error);
                cu += step[0]; cv += step[1];
                if (!radiusFixed) r += step[2];
                if (step.Sum(s => s * s) < 1e-20) break;
            }
            double rms = Math.Sqrt(pts.Average(p => Math.Pow(Math.Sqrt((p.u - cu) * (p.u - cu) + (p.v - cv) * (p.v - cv)) - r, 2)));
            if (!double.IsFinite(rms) || !(r > 0)) return new FitResult(Solution.Error);
            var c = p0 + x * cu + y * cv;
            cylinder = new InfiniteCylinder3D(new Point3D(c.X, c.Y, c.Z), cylinder.ZAxis, r);
            return new FitResult(Solution.Ok);
        }

        /// <summary>Solution of the normal equations of rows · k = values; null when singular.</summary>
        private static double[] LeastSquares(double[][] rows, double[] values)
        {
            if (rows.Length == 0) return null;
            int n = rows[0].Length;
            var a = new double[n, n + 1];
            for (int i = 0; i < rows.Length; i++)
                for (int r = 0; r < n; r++)
                {
                    for (int c = 0; c < n; c++) a[r, c] += rows[i][r] * rows[i][c];
                    a[r, n] += rows[i][r] * values[i];
                }
            for (int col = 0; col < n; col++)
            {
                int pivot = Enumerable.Range(col, n - col).OrderByDescending(r => Math.Abs(a[r, col])).First();
                if (Math.Abs(a[pivot, col]) < 1e-12) return null;
                for (int c = 0; c <= n; c++) (a[col, c], a[pivot, c]) = (a[pivot, c], a[col, c]);
                for (int r = 0; r < n; r++)
                {
                    if (r == col) continue;
                    double f = a[r, col] / a[col, col];
                    for (int c = col; c <= n; c++) a[r, c] -= f * a[col, c];
                }
            }
            return Enumerable.Range(0, n).Select(r => a[r, n] / a[r, r]).ToArray();
        }

        /// <summary>Eigenvalues and unit eigenvectors of a symmetric 3x3 matrix (Jacobi rotations), largest eigenvalue first.</summary>
        private static (double[] values, Vector3D[] vectors) Eigen(double[,] s)
        {
            var a = (double[,])s.Clone();
            var v = new double[,] { { 1, 0, 0 }, { 0, 1, 0 }, { 0, 0, 1 } };
            for (int sweep = 0; sweep < 50; sweep++)
                for (int p = 0; p < 2; p++)
                    for (int q = p + 1; q < 3; q++)
                    {
                        if (Math.Abs(a[p, q]) < 1e-15) continue;
                        double theta = (a[q, q] - a[p, p]) / (2 * a[p, q]);
                        double t = Math.Sign(theta == 0 ? 1 : theta) / (Math.Abs(theta) + Math.Sqrt(theta * theta + 1));
                        double c = 1 / Math.Sqrt(t * t + 1), sn = t * c;
                        for (int k = 0; k < 3; k++)
                        {
                            double akp = a[k, p], akq = a[k, q];
                            a[k, p] = c * akp - sn * akq; a[k, q] = sn * akp + c * akq;
                        }
                        for (int k = 0; k < 3; k++)
                        {
                            double apk = a[p, k], aqk = a[q, k];
                            a[p, k] = c * apk - sn * aqk; a[q, k] = sn * apk + c * aqk;
                        }
                        for (int k = 0; k < 3; k++)
                        {
                            double vkp = v[k, p], vkq = v[k, q];
                            v[k, p] = c * vkp - sn * vkq; v[k, q] = sn * vkp + c * vkq;
                        }
                    }
            var order = new[] { 0, 1, 2 }.OrderByDescending(i => a[i, i]).ToArray();
            return (order.Select(i => a[i, i]).ToArray(), order.Select(i => new Vector3D(v[0, i], v[1, i], v[2, i])).ToArray());
        }
    }
}
