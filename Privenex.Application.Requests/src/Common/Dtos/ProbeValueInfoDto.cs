using Privenex.Application.Requests.Methods.Dtos;

namespace Privenex.Application.Requests.Common.Dtos;

/// <summary>
/// Data used for capturing probe values.
/// </summary>
public struct ProbeValueInfoDto
{
    #region Properties

    /// <summary>
    /// Kind of computed value being captured.
    /// </summary>
    public ComputedValueTypeDto Type { get; set; }

    /// <summary>
    /// Unit of (physical) measurement.
    /// If omitted, it is taken from the associated physical group.
    /// </summary>
    public string UnitName { get; set; }

    /// <summary>
    /// Indicates, whether the value can be averaged or not.
    /// The figure of merit cannot be averaged at this time.
    /// </summary>
    public bool CanBeAveraged { get; set; }

    #endregion Properties
}
