/*
 * Holds shared constants, such as the vertex count of a quadrilateral.
 */
namespace GalriNor.Types.Utilities
{
    public static class Consts
    {
        public const int QuadrilateralVertexCount = 4;
    }
}
