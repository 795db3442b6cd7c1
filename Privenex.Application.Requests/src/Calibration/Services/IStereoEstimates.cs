namespace Privenex.Application.Requests.Calibration.Services
{
    /// <summary>
    /// The stereo estimates of one camera pair, handed from one request to another; only the
    /// application layer reads them.
    /// </summary>
    public interface IStereoEstimates
    {
    }

    /// <summary>
    /// The grids detected in both cameras of a pair, handed from one request to another; only the
    /// application layer reads them.
    /// </summary>
    public interface IDetectedStereoGrids
    {
    }
}
