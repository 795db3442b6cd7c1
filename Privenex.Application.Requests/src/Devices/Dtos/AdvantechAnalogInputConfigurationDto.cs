namespace Privenex.Application.Requests.Devices.Dtos
{
    /// <summary>
    /// Advantech analog input with sixteen channels, each created by default so none starts null
    /// unless set to null.
    /// </summary>
    public class AdvantechAnalogInputConfigurationDto : InputDeviceConfigurationDto,
                                                        IAnalogInputConfigurationDto
    {
        /// <summary>
        /// Gets or sets the device ID.
        /// </summary>
        public int? DeviceId { get; set; }

        /// <summary>
        /// Gets or sets the advantech profile file path.
        /// </summary>
        public string ProfileFilePath { get; set; }

        /// <summary>
        /// Gets a collection of available channels.
        /// </summary>
        public AnalogInputChannelConfigurationDto[] GetChannels()
        {
            // Index i of the result is ChannelNConfig for N equal to i. The array is new each
            // call, so editing it does not replace channels.
            return new AnalogInputChannelConfigurationDto[]
                   {
                       Channel0Config, Channel1Config, Channel2Config, Channel3Config, Channel4Config,
                       Channel5Config, Channel6Config, Channel7Config, Channel8Config, Channel9Config,
                       Channel10Config, Channel11Config, Channel12Config, Channel13Config, Channel14Config,
                       Channel15Config
                   };
        }

        /// <summary>
        /// Gets or sets the sampling rate in Hz.
        /// </summary>
        public double SamplingRateHz { get; set; }

        /// <summary>
        /// Gets or sets the sample count.
        /// </summary>
        public int SampleCount { get; set; }

        /// <summary>
        /// Gets or sets the config for channel 0.
        /// </summary>
        public AnalogInputChannelConfigurationDto Channel0Config { get; set; } = new AnalogInputChannelConfigurationDto();
        /// <summary>
        /// Gets or sets the config for channel 1.
        /// </summary>
        public AnalogInputChannelConfigurationDto Channel1Config { get; set; } = new AnalogInputChannelConfigurationDto();
        /// <summary>
        /// Gets or sets the config for channel 2.
        /// </summary>
        public AnalogInputChannelConfigurationDto Channel2Config { get; set; } = new AnalogInputChannelConfigurationDto();
        /// <summary>
        /// Gets or sets the config for channel 3.
        /// </summary>
        public AnalogInputChannelConfigurationDto Channel3Config { get; set; } = new AnalogInputChannelConfigurationDto();
        /// <summary>
        /// Gets or sets the config for channel 4.
        /// </summary>
        public AnalogInputChannelConfigurationDto Channel4Config { get; set; } = new AnalogInputChannelConfigurationDto();
        /// <summary>
        /// Gets or sets the config for channel 5.
        /// </summary>
        public AnalogInputChannelConfigurationDto Channel5Config { get; set; } = new AnalogInputChannelConfigurationDto();
        /// <summary>
        /// Gets or sets the config for channel 6.
        /// </summary>
        public AnalogInputChannelConfigurationDto Channel6Config { get; set; } = new AnalogInputChannelConfigurationDto();
        /// <summary>
        /// Gets or sets the config for channel 7.
        /// </summary>
        public AnalogInputChannelConfigurationDto Channel7Config { get; set; } = new AnalogInputChannelConfigurationDto();
        /// <summary>
        /// Gets or sets the config for channel 8.
        /// </summary>
        public AnalogInputChannelConfigurationDto Channel8Config { get; set; } = new AnalogInputChannelConfigurationDto();
        /// <summary>
        /// Gets or sets the config for channel 9.
        /// </summary>
        public AnalogInputChannelConfigurationDto Channel9Config { get; set; } = new AnalogInputChannelConfigurationDto();
        /// <summary>
        /// Gets or sets the config for channel 10.
        /// </summary>
        public AnalogInputChannelConfigurationDto Channel10Config { get; set; } = new AnalogInputChannelConfigurationDto();
        /// <summary>
        /// Gets or sets the config for channel 11.
        /// </summary>
        public AnalogInputChannelConfigurationDto Channel11Config { get; set; } = new AnalogInputChannelConfigurationDto();
        /// <summary>
        /// Gets or sets the config for channel 12.
        /// </summary>
        public AnalogInputChannelConfigurationDto Channel12Config { get; set; } = new AnalogInputChannelConfigurationDto();
        /// <summary>
        /// Gets or sets the config for channel 13.
        /// </summary>
        public AnalogInputChannelConfigurationDto Channel13Config { get; set; } = new AnalogInputChannelConfigurationDto();
        /// <summary>
        /// Gets or sets the config for channel 14.
        /// </summary>
        public AnalogInputChannelConfigurationDto Channel14Config { get; set; } = new AnalogInputChannelConfigurationDto();
        /// <summary>
        /// Gets or sets the config for channel 15.
        /// </summary>
        public AnalogInputChannelConfigurationDto Channel15Config { get; set; } = new AnalogInputChannelConfigurationDto();
    }
}
