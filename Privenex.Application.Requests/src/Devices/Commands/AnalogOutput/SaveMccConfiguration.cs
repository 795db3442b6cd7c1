/*
 * MediatR command with no result that carries an MCC analog output configuration to be saved.
 */
using System;
using Privenex.Application.Requests.Devices.Dtos;
using MediatR;

namespace Privenex.Application.Requests.Devices.Commands.AnalogOutput;

public class SaveMccConfiguration : IRequest
{
    #region Constructor

    /// <summary>
    /// A null configuration throws ArgumentNullException, so Configuration is never null after
    /// construction.
    /// </summary>
    public SaveMccConfiguration(MccAnalogOutputConfigurationDto configuration) =>
        Configuration = configuration ?? throw new ArgumentNullException(nameof(configuration));

    #endregion Constructor

    #region Methods

    public MccAnalogOutputConfigurationDto Configuration { get; }

    #endregion Methods
}
