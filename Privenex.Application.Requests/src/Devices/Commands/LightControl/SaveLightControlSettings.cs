using System;
using System.Collections.Generic;
using Privenex.Application.Requests.Devices.Dtos;
using MediatR;

namespace Privenex.Application.Requests.Devices.Commands.LightControl
{
    /// <summary>
    /// Stores the general settings for the light controller configurations.
    /// </summary>
    /// <remarks>
    /// Especially, these settings enable/disable the light controlling devices. The engine requires them.
    /// </remarks>
    public class SaveLightControlSettings : IRequest
    {
        #region Constructor

        public SaveLightControlSettings(LightControlSettingsDto settings,
                                        IReadOnlyList<LightControlConfigurationDto> configurations)
            : base()
        {
            // Both arguments are rejected when null; an empty configuration list is still
            // accepted.
            Settings = settings ?? throw new ArgumentNullException(nameof(settings));
            // The list is kept by reference, not copied, so changes the caller makes later are
            // visible through this property.
            Configurations = configurations ?? throw new ArgumentNullException(nameof(configurations));
        }

        #endregion Constructor

        #region Methods

        public LightControlSettingsDto Settings { get; }

        public IReadOnlyList<LightControlConfigurationDto> Configurations { get; }

        #endregion Methods
    }
}
