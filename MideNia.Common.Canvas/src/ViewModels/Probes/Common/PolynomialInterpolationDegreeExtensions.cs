/*
 * Clamps an integer degree into PolynomialInterpolationDegree: values below Linear become Linear,
 * values above Cubic become Cubic, and values between them are cast directly.
 */
namespace MideNia.Common.Canvas.ViewModels.Probes.Common;

public static class PolynomialInterpolationDegreeExtensions
{
    public static PolynomialInterpolationDegree ClipPolynomialDegreeToEnum(this int degree)
    {
        if (degree < (int)PolynomialInterpolationDegree.Linear)
            return PolynomialInterpolationDegree.Linear;
        if (degree > (int)PolynomialInterpolationDegree.Cubic)
            return PolynomialInterpolationDegree.Cubic;
        return (PolynomialInterpolationDegree)degree;
    }
}
