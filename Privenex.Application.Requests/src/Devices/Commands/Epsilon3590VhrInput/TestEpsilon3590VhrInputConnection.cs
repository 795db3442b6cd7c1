using Privenex.Application.Requests.Devices.Dtos;
using MediatR;

namespace Privenex.Application.Requests.Devices.Commands.Epsilon3590VhrInput;

/// <summary>
/// Establishes a connection to report potential errors before identifying a remote host.
/// If tcp connection to server succeeds, monitoring will attempt to make a connection and read dose rate status.
/// </summary>
public class TestEpsilon3590VhrInputConnection(Epsilon3590VhrInputConfigurationDto configuration) : IRequest
{
    #region Methods

    /// <summary>
    /// Stored without a null check, so a null configuration reaches the handler as is.
    /// </summary>
    public Epsilon3590VhrInputConfigurationDto Configuration { get; } = configuration;

    #endregion Methods
}
