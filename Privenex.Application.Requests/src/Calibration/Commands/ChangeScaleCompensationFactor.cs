namespace Privenex.Application.Requests.Calibration.Commands
{
	/// <summary>
	/// Changes the scale compensation factor of a stored 2D or 3D calibration.
	/// </summary>
	public class ChangeScaleCompensationFactor : ChangeScaleCompensationFactorBase
	{
		public ChangeScaleCompensationFactor(string calibrationId, double scaleCompensationFactor, bool is3d) : base(calibrationId, scaleCompensationFactor)
		{
			Is3d = is3d;
		}

		public bool Is3d { get; }
	}
}
