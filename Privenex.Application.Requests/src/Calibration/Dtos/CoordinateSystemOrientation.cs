/*
 * Four orientations plus Unknown; Right is 0, so a default value is Right, not Unknown.
 */
namespace Privenex.Application.Requests.Calibration.Dtos
{
    public enum CoordinateSystemOrientation
    {
        Right,
        Up,
        Left,
        Down,
        Unknown
    }
}
