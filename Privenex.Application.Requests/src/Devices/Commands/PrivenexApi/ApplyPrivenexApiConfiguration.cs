/*
 * MediatR command with no result whose only data is the RunDevice flag, set once by the
 * constructor and read-only afterwards.
 */
using MediatR;

namespace Privenex.Application.Requests.Devices.Commands.PrivenexApi;

public class ApplyPrivenexApiConfiguration : IRequest
{
    #region Constructor

    public ApplyPrivenexApiConfiguration(bool runDevice) => RunDevice = runDevice;

    #endregion Constructor

    #region Methods

    public bool RunDevice { get; }

    #endregion Methods
}
