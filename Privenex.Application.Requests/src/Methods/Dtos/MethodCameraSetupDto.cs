/*
 * Full camera setup: the basic camera settings plus a list of AoIs rectangles.
 */
using GalriNor.Types.Geometry;
using System.Collections.Generic;

namespace Privenex.Application.Requests.Methods.Dtos
{
    public class MethodCameraSetupDto : MethodBasicCameraSetupDto
    {
        public IReadOnlyList<Rectangle2I> AoIs { get; set; }
    }
}
