/*
 * MediatR command with no result that carries a ZP500N input configuration to be tested.
 */
using System;
using Privenex.Application.Requests.Devices.Dtos;
using MediatR;

namespace Privenex.Application.Requests.Devices.Commands.ZP500N;

public class TestZp500NInputConnection : IRequest
{
    #region Constructor

    /// <summary>
    /// A null configuration throws ArgumentNullException, so Configuration is never null after
    /// construction.
    /// </summary>
    public TestZp500NInputConnection(Zp500NInputConfigurationDto configuration) =>
        Configuration = configuration ?? throw new ArgumentNullException(nameof(configuration));

    #endregion Constructor

    #region Methods

    public Zp500NInputConfigurationDto Configuration { get; }

    #endregion Methods
}
