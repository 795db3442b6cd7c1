/*
 * MediatR command with no response value wrapping global calibration settings. A null DTO throws
 * ArgumentNullException at construction.
 */
using System;
using MediatR;
using Privenex.Application.Requests.Settings.Dtos;

namespace Privenex.Application.Requests.Settings.Commands
{
    public class SetGlobalCalibrationSettings : IRequest
    {
        public GlobalCalibrationSettingsDto Settings { get; }

        public SetGlobalCalibrationSettings(GlobalCalibrationSettingsDto settings)
        {
            this.Settings = settings ?? throw new ArgumentNullException(nameof(settings));
        }
    }
}
