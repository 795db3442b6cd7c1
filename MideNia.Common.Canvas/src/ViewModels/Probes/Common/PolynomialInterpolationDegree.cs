namespace MideNia.Common.Canvas.ViewModels.Probes.Common;

/// <summary>
/// Degree of the polynomial that interpolates a probe's values; each value is the degree itself.
/// </summary>
public enum PolynomialInterpolationDegree
{
    Linear = 1,
    Quadratic = 2,
    Cubic = 3,
}
