/*
 * Gives a width correction factor from a sample radius and converts physical lengths to whole
 * pixels.
 */
namespace Privenex.Application.Requests.Methods.Services;

public interface IMethodValueConverterService
{
    double GetWidthCorrectionFactor(decimal sampleRadius);
    
    int ConvertLengthPhysicalToPx(double lengthPhysical);
}
