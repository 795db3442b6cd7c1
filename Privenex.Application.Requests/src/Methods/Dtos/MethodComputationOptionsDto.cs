/*
 * Mutable set of numeric computation settings: a search period, pixel search distances, sigma and
 * residual limits, a reference image count, gradient options and a filter length.
 */
namespace Privenex.Application.Requests.Methods.Dtos
{
    public class MethodComputationOptionsDto
    {
        public int LostSearchPeriod { get; set; }
        public decimal MaxPositionSigmaPx { get; set; }
        public decimal MaxResidualPerPixel { get; set; }
        public int AxialMaxSearchDistancePx { get; set; }
        public int TransMaxSearchDistancePx { get; set; }
        public int BalancedReferenceImageCount { get; set; }
        public bool UseAntiAliasingGradient { get; set; }
        public decimal GradientScaleFactor { get; set; }
        public int FilterLengthPx { get; set; }
    }
}
