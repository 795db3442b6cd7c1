/*
 * MediatR command with no result that carries an MCC analog input configuration to be saved.
 */
using System;
using Privenex.Application.Requests.Devices.Dtos;
using MediatR;

namespace Privenex.Application.Requests.Devices.Commands.AnalogInput;

public class SaveMccAnalogInputConfiguration : IRequest
{
    #region Constructor

    /// <summary>
    /// A null configuration throws ArgumentNullException, so Configuration is never null after
    /// construction.
    /// </summary>
    public SaveMccAnalogInputConfiguration(MccAnalogInputConfigurationDto configuration) =>
        Configuration = configuration ?? throw new ArgumentNullException(nameof(configuration));

    #endregion Constructor

    #region Methods

    public MccAnalogInputConfigurationDto Configuration { get; }

    #endregion Methods
}
