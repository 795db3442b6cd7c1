// Stand-in for GalriNor.Calibration, which no registry here serves: the measuring plane's offset from the calibrated coordinate system.
namespace GalriNor.Calibration.CoordinateSystem
{
    /// <summary>
    /// Shift of the measuring plane along the camera axis, positive towards the camera.
    /// </summary>
    public readonly struct CoordinateSystemOffset
    {
        private CoordinateSystemOffset(double distanceTowardsCamera) { DistanceTowardsCamera = distanceTowardsCamera; }

        public double DistanceTowardsCamera { get; }

        public static CoordinateSystemOffset Zero => default;

        public static CoordinateSystemOffset TowardsCamera(double distance) => new CoordinateSystemOffset(distance);
    }
}
