/*
 * Returns the saved configuration of the analog output device named by DeviceName, mapped to its
 * DTO. The base class LoadAnalogConfigurationHandler does the loading, including the fallback to a
 * default configuration when nothing is stored. This class only supplies the name and does the
 * mapping.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using Privenex.Application.Requests.Devices.Dtos;
using Privenex.Application.Requests.Devices.Queries.AnalogOutput;
using Privenex.Domain.Devices;
using Privenex.Domain.Devices.Configurations;
using Privenex.Domain.Repositories;
using AutoMapper;
using MediatR;
using Utility.QueueableRequest;

namespace Privenex.Application.Devices.Queries.AnalogOutput
{
    public class LoadAdvantechAnalogOutputConfigurationHandler : LoadAnalogConfigurationHandler<AdvantechOutputConfiguration>,
                                                                 IQueueableRequestHandler<LoadAdvantechAnalogOutputConfiguration, AdvantechAnalogOutputConfigurationDto>
    {
        private readonly IMapper _mapper;

        public LoadAdvantechAnalogOutputConfigurationHandler(
            IRepository<IOutputConfiguration> outputConfigurationRepository, IMapper mapper)
            : base(outputConfigurationRepository)
        {
            // The mapper is null-checked here; the base class checks the repository.
            _mapper = mapper ?? throw new ArgumentNullException(nameof(mapper));
        }

        #region LoadAnalogConfigurationHandler

        /// <summary>
        /// Key under which the base class looks up the stored configuration in the output
        /// repository.
        /// </summary>
        protected override string DeviceName => "Advantech DAQ";

        #endregion

        #region IRequestHandler

        public Task<AdvantechAnalogOutputConfigurationDto> Handle(LoadAdvantechAnalogOutputConfiguration request, CancellationToken cancellationToken)
        {
            var configuration = LoadConfiguration();

            // The result is wrapped in a completed task because loading and mapping run
            // synchronously.
            return Task.FromResult(_mapper.Map<AdvantechAnalogOutputConfigurationDto>(configuration));
        }

        #endregion
    }
}
