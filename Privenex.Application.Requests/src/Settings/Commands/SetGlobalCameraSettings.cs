/*
 * MediatR command with no response value wrapping global camera settings. A null DTO throws
 * ArgumentNullException at construction.
 */
using System;
using Privenex.Application.Requests.Settings.Dtos;
using MediatR;

namespace Privenex.Application.Requests.Settings.Commands
{
    public class SetGlobalCameraSettings : IRequest
    {
        public GlobalCameraSettingsDto Settings { get; }

        public SetGlobalCameraSettings(GlobalCameraSettingsDto settings)
        {
            this.Settings = settings ?? throw new ArgumentNullException(nameof(settings));
        }
    }
}
