namespace Privenex.Application.Requests.Measurement.Dtos;

/// <summary>
/// Represents the disk usage status based on thresholds.
/// </summary>
public enum DiskUsageStatus
{
    /// <summary>
    /// Disk usage is normal (less than warning threshold).
    /// </summary>
    Normal,

    /// <summary>
    /// Disk usage is in caution state (exceeds warning threshold).
    /// </summary>
    Caution,

    /// <summary>
    /// Disk usage is critical (exceeds critical threshold).
    /// Write operations should be disabled.
    /// </summary>
    Critical,

    /// <summary>
    /// Unable to determine disk usage status.
    /// </summary>
    Unknown
}
