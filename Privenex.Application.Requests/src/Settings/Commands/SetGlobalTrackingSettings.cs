/*
 * MediatR command with no response value wrapping global tracking settings. A null DTO throws
 * ArgumentNullException at construction.
 */
using System;
using Privenex.Application.Requests.Settings.Dtos;
using MediatR;

namespace Privenex.Application.Requests.Settings.Commands
{
    public class SetGlobalTrackingSettings : IRequest
    {
        public GlobalTrackingSettingsDto Settings { get; }

        public SetGlobalTrackingSettings(GlobalTrackingSettingsDto settings)
        {
            this.Settings = settings ?? throw new ArgumentNullException(nameof(settings));
        }
    }
}
