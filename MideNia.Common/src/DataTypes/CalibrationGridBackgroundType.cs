namespace MideNia.Common.DataTypes;

/// <summary>
/// The background of the calibration grid: light or dark.
/// </summary>
public enum CalibrationGridBackgroundType
{
	Dark,
	Light
}
