/*
 * MediatR command with no response value that wraps a GeneralSettingsDto, stored without a null
 * check.
 */
using Privenex.Application.Requests.Settings.Dtos;
using MediatR;

namespace Privenex.Application.Requests.Settings.Commands
{
    public class SetGeneralSettings : IRequest
    {
        public SetGeneralSettings(GeneralSettingsDto generalSettings)
        {
            GeneralSettings = generalSettings;
        }

        public GeneralSettingsDto GeneralSettings { get; }
    }
}
