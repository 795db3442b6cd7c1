/*
 * Detects an image file mask in a directory, returning its occurrence count as an out value, or
 * guesses one.
 */
namespace Privenex.Domain.Utilities;

public interface IImageMaskDetector
{
    string DetectImageMask(string directory, out int numberOfOccurrences);

    string GuessImageMask(string directory);
}
