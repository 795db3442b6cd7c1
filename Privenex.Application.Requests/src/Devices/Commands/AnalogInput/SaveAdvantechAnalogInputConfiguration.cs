using Privenex.Application.Requests.Devices.Dtos;
using MediatR;

namespace Privenex.Application.Requests.Devices.Commands.AnalogInput
{
    /// <summary>
    /// Stores the configuration of an Advantech analog image input.
    /// If this brings the Advantech analog configuration to "valid", the product initializes the engine's image
    /// feed-back
    /// source.
    /// If this brings the Advantech configuration back to "invalid", the product clears the engine's image feed-back.
    /// </summary>
    public class SaveAdvantechAnalogInputConfiguration(AdvantechAnalogInputConfigurationDto configuration) : IRequest
    {
        #region Methods

        /// <summary>
        /// Stored without a null check, so null can reach the handler.
        /// </summary>
        public AdvantechAnalogInputConfigurationDto Configuration { get; } = configuration;

        #endregion Methods
    }
}
