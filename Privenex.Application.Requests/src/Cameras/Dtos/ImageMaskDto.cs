/*
 * Immutable pair of an image mask string and the number of times that mask occurs.
 */
namespace Privenex.Application.Requests.Cameras.Dtos
{
    public class ImageMaskDto
    {
        public ImageMaskDto(string imageMask, int numberOfOccurrences)
        {
            ImageMask = imageMask;
            NumberOfOccurrences = numberOfOccurrences;
        }

        public string ImageMask { get; }

        public int NumberOfOccurrences { get; }
    }
}
