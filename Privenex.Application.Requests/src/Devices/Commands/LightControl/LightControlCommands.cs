using System;
using Privenex.Application.Requests.Devices.Dtos;
using MediatR;

namespace Privenex.Application.Requests.Devices.Commands.LightControl
{
    /// <summary>
    /// Adds a new light control device with a default configuration and returns that configuration.
    /// </summary>
    public class CreateLightControl : IRequest<LightControlConfigurationDto>
    {
    }

    /// <summary>
    /// Removes the light control device at the given index together with its configuration.
    /// </summary>
    public class RemoveLightControl : IRequest
    {
        public RemoveLightControl(int index) => Index = index;

        public int Index { get; }
    }

    /// <summary>
    /// Replaces the configuration of one light control device and reconnects it when asked.
    /// </summary>
    public class UpdateLightControlConfiguration : IRequest
    {
        public UpdateLightControlConfiguration(LightControlConfigurationDto configuration, int deviceIndex, bool connectDevice)
        {
            Configuration = configuration ?? throw new ArgumentNullException(nameof(configuration));
            DeviceIndex = deviceIndex;
            ConnectDevice = connectDevice;
        }

        public LightControlConfigurationDto Configuration { get; }

        public int DeviceIndex { get; }

        public bool ConnectDevice { get; }
    }

    /// <summary>
    /// Stores the light control settings.
    /// </summary>
    public class SaveLightControlConfigurations : IRequest
    {
        public SaveLightControlConfigurations(LightControlSettingsDto settings)
        {
            Settings = settings ?? throw new ArgumentNullException(nameof(settings));
        }

        public LightControlSettingsDto Settings { get; }
    }
}
