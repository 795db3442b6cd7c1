// Stand-in for GalriNor.Common, which no registry here serves: plane strain tensors of tracked points from a least-squares deformation gradient over each point's nearest neighbours (in the XY plane).
using GalriNor.Common.LinearAlgebra.RobustRegression;
using GalriNor.Types.Geometry;
using GalriNor.Types.Geometry.Transforms;

namespace GalriNor.Common.LinearAlgebra.RobustRegression
{
    public enum RobustRegressionType { LeastSquares, Huber, BiSquare }
}

namespace GalriNor.Common.Deformations
{
    public enum TensorType { LagrangianStrain2D, RightCauchyGreenTensor, EulerianStrain2D, OrthogonalBiotStrain }

    /// <summary>A symmetric 2D tensor.</summary>
    public readonly struct PlaneTensor2D
    {
        public PlaneTensor2D(double exx, double exy, double eyy) { Exx = exx; Exy = exy; Eyy = eyy; }
        public double Exx { get; }
        public double Exy { get; }
        public double Eyy { get; }

        /// <summary>Eigenvalues (E1 the larger) and their unit directions.</summary>
        public EigenResult3D GetPrincipals()
        {
            double m = (Exx + Eyy) / 2, r = Math.Sqrt((Exx - Eyy) * (Exx - Eyy) / 4 + Exy * Exy);
            double angle = 0.5 * Math.Atan2(2 * Exy, Exx - Eyy);
            var v1 = new Vector3D(Math.Cos(angle), Math.Sin(angle), 0);
            var v2 = new Vector3D(-Math.Sin(angle), Math.Cos(angle), 0);
            return new EigenResult3D(m + r, m - r, v1, v2);
        }
    }

    public class SurfaceOptions
    {
        /// <summary>Neighbours (the point included) used for each point's fit.</summary>
        public int PointCount { get; set; } = 9;
        public UVector3D PreferredPlaneDirection { get; set; }
    }

    public class TensorComputerOptions
    {
        public TensorType Tensor { get; set; }
        public bool FillHoles { get; set; }
        public RobustRegressionType Regression { get; set; }
        public SurfaceOptions SurfaceOptions { get; } = new SurfaceOptions();
        public bool Tensors2DComputed { get; set; }
    }

    public class TensorComputer
    {
        private readonly Point3D?[] _reference;
        private readonly TensorComputerOptions _options;
        private readonly int[][] _neighbours;

        public TensorComputer(IReadOnlyList<Point3D?> referencePoints, TensorComputerOptions options, int threadCount)
        {
            _reference = referencePoints.ToArray();
            _options = options;
            int k = Math.Max(3, options.SurfaceOptions.PointCount);
            _neighbours = _reference.Select((p, i) => p == null ? Array.Empty<int>() :
                Enumerable.Range(0, _reference.Length).Where(j => _reference[j] != null)
                    .OrderBy(j => _reference[j].Value.DistanceTo(p.Value)).Take(k).ToArray()).ToArray();
        }

        /// <summary>Fills one tensor per point; null where the point or too many neighbours are lost.</summary>
        public void ComputeAndUpdate(IReadOnlyList<Point3D?> trackedPoints, PlaneTensor2D?[] tensors)
        {
            for (int i = 0; i < _reference.Length; i++)
                tensors[i] = _reference[i] is { } r && trackedPoints[i] is { } t ? Compute(i, r, t, trackedPoints) : null;
        }

        private PlaneTensor2D? Compute(int i, Point3D r0, Point3D t0, IReadOnlyList<Point3D?> tracked)
        {
            // Least squares for F in dx = F dX over the neighbours: F = (sum dx dX^T)(sum dX dX^T)^-1.
            double sxx = 0, sxy = 0, syy = 0, a11 = 0, a12 = 0, a21 = 0, a22 = 0; int n = 0;
            foreach (int j in _neighbours[i])
            {
                if (j == i || tracked[j] is not { } t) continue;
                var r = _reference[j].Value;
                double dX = r.X - r0.X, dY = r.Y - r0.Y, dx = t.X - t0.X, dy = t.Y - t0.Y;
                sxx += dX * dX; sxy += dX * dY; syy += dY * dY;
                a11 += dx * dX; a12 += dx * dY; a21 += dy * dX; a22 += dy * dY;
                n++;
            }
            double det = sxx * syy - sxy * sxy;
            if (n < 2 || Math.Abs(det) < 1e-12) return null;
            double i11 = syy / det, i12 = -sxy / det, i22 = sxx / det;
            double f11 = a11 * i11 + a12 * i12, f12 = a11 * i12 + a12 * i22, f21 = a21 * i11 + a22 * i12, f22 = a21 * i12 + a22 * i22;
            // C = F^T F, B = F F^T
            double c11 = f11 * f11 + f21 * f21, c12 = f11 * f12 + f21 * f22, c22 = f12 * f12 + f22 * f22;
            switch (_options.Tensor)
            {
                case TensorType.RightCauchyGreenTensor:
                    return new PlaneTensor2D(c11, c12, c22);
                case TensorType.EulerianStrain2D:
                {
                    double b11 = f11 * f11 + f12 * f12, b12 = f11 * f21 + f12 * f22, b22 = f21 * f21 + f22 * f22;
                    double bd = b11 * b22 - b12 * b12;
                    if (Math.Abs(bd) < 1e-12) return null;
                    return new PlaneTensor2D(0.5 * (1 - b22 / bd), 0.5 * (b12 / bd), 0.5 * (1 - b11 / bd));
                }
                case TensorType.OrthogonalBiotStrain:
                {
                    // U = sqrt(C) through C's eigen decomposition; Biot strain = U - I.
                    var p = new PlaneTensor2D(c11, c12, c22).GetPrincipals();
                    double s1 = Math.Sqrt(Math.Max(0, p.E1Value)) - 1, s2 = Math.Sqrt(Math.Max(0, p.E2Value)) - 1;
                    var v = p.E1UnitVector; var w = p.E2UnitVector;
                    return new PlaneTensor2D(s1 * v.X * v.X + s2 * w.X * w.X, s1 * v.X * v.Y + s2 * w.X * w.Y, s1 * v.Y * v.Y + s2 * w.Y * w.Y);
                }
                default:
                    return new PlaneTensor2D(0.5 * (c11 - 1), 0.5 * c12, 0.5 * (c22 - 1));
            }
        }
    }
}
