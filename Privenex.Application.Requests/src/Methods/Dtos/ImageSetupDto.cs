/*
 * Adds a list of AoIs rectangles to the basic image setup settings.
 */
using GalriNor.Types.Geometry;
using System.Collections.Generic;

namespace Privenex.Application.Requests.Methods.Dtos
{
    public class ImageSetupDto : MethodBasicImageSetupDto
    {
        public IReadOnlyList<Rectangle2I> AoIs { get; set; }
    }
}
