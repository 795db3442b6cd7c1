using System;
using Privenex.Application.Requests.Devices.Dtos;
using MediatR;

namespace Privenex.Application.Requests.Devices.Commands.ZP500N
{
    /// <summary>
    /// Saves the configuration of a ZP500N input device.
    /// </summary>
    public class SaveZp500NInputConfiguration : IRequest
    {
        /// <summary>
        /// Null is rejected here, so handlers always receive a configuration to save.
        /// </summary>
        public SaveZp500NInputConfiguration(Zp500NInputConfigurationDto configuration)
        {
            Configuration = configuration ?? throw new ArgumentNullException(nameof(configuration));
        }

        /// <summary>
        /// Gets the configuration to save.
        /// </summary>
        public Zp500NInputConfigurationDto Configuration { get; }
    }
}
