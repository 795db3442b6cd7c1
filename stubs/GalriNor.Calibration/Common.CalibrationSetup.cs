// Stand-in for GalriNor.Calibration, which no registry here serves: the description of a calibration grid.
namespace GalriNor.Calibration.Common.CalibrationSetup
{
    public partial class CalibrationGridInfo
    {
        public CalibrationGridInfo(double gridUnitDistance, string unitName, int gridType)
        {
            GridUnitDistance = gridUnitDistance;
            UnitName = unitName;
            GridType = gridType;
        }

        public double GridUnitDistance { get; }
        public string UnitName { get; }
        public int GridType { get; }

        /// <summary>A fiducial grid with the given spacing between neighbouring marks.</summary>
        public static CalibrationGridInfo CreateFiducialDefault(double gridUnitDistance, string unitName, int gridType) =>
            new CalibrationGridInfo(gridUnitDistance, unitName, gridType);
    }
}
