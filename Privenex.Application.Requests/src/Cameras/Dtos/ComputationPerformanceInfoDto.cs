namespace Privenex.Application.Requests.Cameras.Dtos;

public class ComputationPerformanceInfoDto
{
    #region Properties

    /// <summary>
    /// Measured FPS, i.e. number of complete engine cycles executed per seconds.
    /// This value is null, if the measure is not available yet.
    /// </summary>
    public double? Fps { get; set; }

    /// <summary>
    /// Time for the last execution of the complete end-to-end engine image processing.
    /// This time does not include the time to acquire image data from the camera.
    /// It includes transferring resulting data to the client and visualisation of the results.
    /// </summary>
    public double RecentComputationTimeMs { get; set; }

    #endregion Properties

    #region Methods

    /// <summary>
    /// Returns the maximum possible frame rate that the engine computer can process the current cycle, or null, if
    /// RecentComputationTimeMs is less or equal 0.
    /// </summary>
    public double? GetMaxFps()
    {
        // Written as a negated greater-than so that NaN also returns null, not just zero or
        // negative times.
        if (!(RecentComputationTimeMs > 0))
        {
            return null;
        }

        // Converts milliseconds per cycle to cycles per second; for example 40 ms gives 1000 / 40
        // = 25 fps.
        return 1000 / RecentComputationTimeMs;
    }

    #endregion Methods
}
