using System;
using Privenex.Application.Requests.Devices.Dtos;
using MediatR;

namespace Privenex.Application.Requests.Devices.Commands.ModbusInput
{
    /// <summary>
    /// Establishes a connection to report potential errors before accepting a remote host.
    /// If connection answers, the monitoring connects and applies the configuration.
    /// </summary>
    public class TestModbusInputConnection : IRequest
    {
        #region Constructor

        /// <summary>
        /// Rejects null, so the connection test always has a configuration to apply once the
        /// connection answers.
        /// </summary>
        public TestModbusInputConnection(ModbusInputConfigurationDto configuration) =>
            Configuration = configuration ?? throw new ArgumentNullException(nameof(configuration));

        #endregion Constructor

        #region Methods

        public ModbusInputConfigurationDto Configuration { get; }

        #endregion Methods
    }
}
