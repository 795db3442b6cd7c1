/*
 * MediatR command with no result that carries an MCC analog input configuration to be tested.
 */
using Privenex.Application.Requests.Devices.Dtos;
using MediatR;

namespace Privenex.Application.Requests.Devices.Commands.AnalogInput;

/// <summary>
/// Accepts the connection and starts measuring.
/// </summary>
public class TestMccAnalogInputConfiguration : IRequest
{
    #region Constructor

    /// <summary>
    /// Unlike the save command for the same configuration type, null is not rejected here and is
    /// stored as is.
    /// </summary>
    public TestMccAnalogInputConfiguration(MccAnalogInputConfigurationDto configuration) =>
        Configuration = configuration;

    #endregion Constructor

    #region Methods

    public MccAnalogInputConfigurationDto Configuration { get; }

    #endregion Methods
}
