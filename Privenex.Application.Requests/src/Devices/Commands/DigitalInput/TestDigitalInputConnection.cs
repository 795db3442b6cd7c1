using System;
using Privenex.Application.Requests.Devices.Dtos;
using MediatR;

namespace Privenex.Application.Requests.Devices.Commands.DigitalInput;

/// <summary>
/// Establishes a connection to report potential errors before accepting a remote host.
/// If connection answers, the monitoring connects and applies the configuration.
/// </summary>
public class TestDigitalInputConnection : IRequest
{
    #region Constructor

    /// <summary>
    /// Rejects null, so the handler always has a configuration to apply once the connection
    /// answers.
    /// </summary>
    public TestDigitalInputConnection(DigitalInputConfigurationDto configuration) =>
        Configuration = configuration ?? throw new ArgumentNullException(nameof(configuration));

    #endregion Constructor

    #region Methods

    public DigitalInputConfigurationDto Configuration { get; }

    #endregion Methods
}
