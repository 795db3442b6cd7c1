using System;
using Privenex.Application.Requests.Devices.Dtos;
using MediatR;

namespace Privenex.Application.Requests.Devices.Commands.HeController
{
    /// <summary>
    /// Establishes a connection to report potential errors before identifying a remote host.
    /// If connection to server succeeds, monitoring will attempt to make a connection and read dose rate status.
    /// </summary>
    public class TestHeControllerInputConnection : IRequest
    {
        #region Constructor

        /// <summary>
        /// Rejects null, so the connection test always has connection settings to use.
        /// </summary>
        public TestHeControllerInputConnection(HeControllerInputConfigurationDto configuration) =>
            Configuration = configuration ?? throw new ArgumentNullException(nameof(configuration));

        #endregion Constructor

        #region Methods

        public HeControllerInputConfigurationDto Configuration { get; }

        #endregion Methods
    }
}
