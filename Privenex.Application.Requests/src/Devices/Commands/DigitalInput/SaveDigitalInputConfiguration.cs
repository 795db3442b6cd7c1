/*
 * MediatR command with no result that carries a digital input configuration to be saved.
 */
using System;
using Privenex.Application.Requests.Devices.Dtos;
using MediatR;

namespace Privenex.Application.Requests.Devices.Commands.DigitalInput;

/// <summary>
/// Stores the configuration of a Digital image input.
/// </summary>
public class SaveDigitalInputConfiguration : IRequest
{
    #region Constructor

    /// <summary>
    /// A null configuration throws ArgumentNullException at construction, so Configuration is never
    /// null once the command exists.
    /// </summary>
    public SaveDigitalInputConfiguration(DigitalInputConfigurationDto configuration) =>
        Configuration = configuration ?? throw new ArgumentNullException(nameof(configuration));

    #endregion Constructor

    #region Methods

    public DigitalInputConfigurationDto Configuration { get; }

    #endregion Methods
}
