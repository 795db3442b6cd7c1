/*
 * Answers a query for the MCC analog input settings by loading a MccInputConfiguration through the
 * inherited LoadConfiguration and turning it into a MccAnalogInputConfigurationDto with
 * AutoMapper. The repository and license manager go unchanged to the base class, which this class
 * specializes through its generic argument and the DeviceName it overrides. Handle does its work
 * synchronously and wraps the mapped result in an already completed task.
 */
namespace Privenex.Application.Devices.Queries.AnalogInput
{
    using System;
    using System.Threading;
    using System.Threading.Tasks;

    using AutoMapper;

    using Privenex.Domain.Devices;
    using Privenex.Domain.Devices.Configurations;
    using Privenex.Domain.Repositories;
    using Privenex.Application.Requests.Devices.Dtos;
    using Privenex.Application.Requests.Devices.Queries.AnalogInput;

    using Sentinel.Licensing;

    using Utility.QueueableRequest;

    /// <summary>
    /// Implements handling of <see cref="LoadMccAnalogInputConfiguration"/> queries.
    /// </summary>
    public class LoadMccAnalogInputConfigurationHandler : LoadAnalogInputConfigurationHandler<MccInputConfiguration>,
        IQueueableRequestHandler<LoadMccAnalogInputConfiguration, MccAnalogInputConfigurationDto>
    {
        private readonly IMapper _mapper;

        /// <summary>
        /// Initializes a new instance of the <see cref="LoadMccAnalogInputConfigurationHandler"/>.
        /// </summary>
        /// <param name="configurationRepository">Repository for <see cref="MccInputConfiguration"/>s.</param>
        /// <param name="licenseManager">Interface to license verification.</param>
        /// <param name="mapper">Mapper.</param>
        public LoadMccAnalogInputConfigurationHandler(
            IRepository<IInputConfiguration> configurationRepository,
            ILicenseManager licenseManager,
            IMapper mapper)
            : base(configurationRepository, licenseManager)
        {
            // A missing mapper fails here, at construction, not at the first query; the repository
            // and license manager are not checked in this constructor and are passed straight to
            // the base.
            _mapper = mapper ?? throw new ArgumentNullException(nameof(mapper));
        }

        /// <inheritdoc/>
        protected override string DeviceName => "MCC Analog Input";

        /// <inheritdoc/>
        public Task<MccAnalogInputConfigurationDto> Handle(LoadMccAnalogInputConfiguration request, CancellationToken cancellationToken)
        {
            MccInputConfiguration config = LoadConfiguration();

            // Task.FromResult returns a finished task, so an awaiting caller continues at once
            // with the mapped DTO.
            return Task.FromResult(_mapper.Map<MccAnalogInputConfigurationDto>(config));
        }
    }
}
