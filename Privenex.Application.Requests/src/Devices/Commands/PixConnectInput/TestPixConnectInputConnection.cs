using System;
using Privenex.Application.Requests.Devices.Dtos;
using MediatR;

namespace Privenex.Application.Requests.Devices.Commands.PixConnectInput
{
    /// <summary>
    /// Establishes a connection to report potential errors before identifying a remote host.
    /// If connection to server succeeds, monitoring will attempt to make a connection and apply the configuration.
    /// If connection to server fails, a message that the server is not responding is displayed.
    /// If connection to server succeeds but the API is not responding or its version is incompatible, a message is
    /// displayed.
    /// </summary>
    public class TestPixConnectInputConnection : IRequest
    {
        #region Constructor

        /// <summary>
        /// Throws ArgumentNullException on a null configuration, so the connection test always has
        /// settings to try.
        /// </summary>
        public TestPixConnectInputConnection(PixConnectInputConfigurationDto configuration) =>
            Configuration = configuration ?? throw new ArgumentNullException(nameof(configuration));

        #endregion Constructor

        #region Methods

        public PixConnectInputConfigurationDto Configuration { get; }

        #endregion Methods
    }
}
