/*
 * Configures the MCC analog input device through MediatR. Loading rebuilds one channel view model
 * per channel DTO, while save and test send the whole configuration. A command on each channel
 * asks which input ranges are supported. A successful query gives every channel the same range
 * list and clears their errors. A failure is logged and its text is written to every channel's
 * ErrorMessage, leaving their range lists unchanged.
 */
using Privenex.Application.Requests.Devices.Commands.AnalogInput;
using Privenex.Application.Requests.Devices.Dtos;
using Privenex.Application.Requests.Devices.Queries.AnalogInput;
using Privenex.Infrastructure;
using Privenex.WpfUtils.Tasks;
using MediatR;
using MideNia.Settings.ViewModels.DeviceConfigurations;
using Prism.Commands;
using Sentinel.Licensing;
using System;
using System.Linq;
using System.Threading.Tasks;
using Utils.Logger;

namespace MideNia.Outputs.ViewModels
{
    public class MccInputConfigurationViewModel : AnalogInputConfigurationViewModel<MccAnalogInputConfigurationDto>
    {
        private static readonly ILogger Log = LogManager.GetLogger(typeof(MccInputConfigurationViewModel));
        private readonly IMediator _mediator;

        public MccInputConfigurationViewModel(ILicenseManager licenseManager, IMediator mediator)
            : base(licenseManager)
        {
            _mediator = mediator;
        }

        public override string DeviceName => "MCC DAQ";
        /// <summary>
        /// None makes the base edit path skip device detection and pass an empty device list.
        /// </summary>
        public override DetectionDeviceTypeDto DetectionDeviceType => DetectionDeviceTypeDto.None;

        public int TotalSampleRate
        {
            get => Dto.TotalSampleRate;
            set
            {
                if (TotalSampleRate == value) return;
                Dto.TotalSampleRate = value;
                OnPropertyChanged();
            }
        }

        protected override async Task<MccAnalogInputConfigurationDto> LoadDto()
        {
            var dto = await _mediator.Send(new LoadMccAnalogInputConfiguration());

            // Clearing first makes repeated loads replace the channels instead of appending to
            // them.
            ChannelConfigs.Clear();
            // The index from Select becomes the channel number, so the first channel DTO is
            // channel 0.
            foreach (var channelConfig in dto.Channels.Select((chDto, i) => new MccInputChannelConfigurationViewModel(i, chDto))) ChannelConfigs.Add(channelConfig);
            // Every channel gets its own command instance, but each one runs the same query for
            // the whole device.
            foreach (var item in ChannelConfigs.OfType<MccInputChannelConfigurationViewModel>())
                item.QuerySupportedRangesCommand = new DelegateCommand(OnQuerySupportedRanges);
            return dto;
        }

        public override async Task SaveChanges()
        {
            await _mediator.Send(new SaveMccAnalogInputConfiguration(Dto));
        }

        public override async Task TestConnection()
        {
            await _mediator.Send(new TestMccAnalogInputConfiguration(Dto));
        }

        private void OnQuerySupportedRanges()
        {
            // DelegateCommand takes a void action, so the task is handed to WithLogger instead of
            // being awaited here.
            this.OnQuerySupportedRangesAsync().WithLogger(Log);
        }

        private async Task OnQuerySupportedRangesAsync()
        {
            try
            {
                // The query sends the current Dto, so unsaved edits such as TotalSampleRate are
                // part of the request.
                var supportedRanges = (await _mediator.Send(new GetMccSupportedInputRanges(Dto))).Select(r => new AnalogRange<MccAnalogRangeDto>(r)).ToList();
                
                foreach (var item in ChannelConfigs.OfType<MccInputChannelConfigurationViewModel>())
                {
                    // All channels share one list instance. The empty ErrorMessage clears any
                    // earlier failure text.
                    item.SupportedAnalogRanges = supportedRanges;
                    item.ErrorMessage = string.Empty;
                }
            }
            catch (Exception ex)
            {
                // The logged text comes from GetDefault, while the channels show
                // Strings.QuerySupportedRangesFailed.
                var message = Resources.Strings.ResourceManager.GetDefault(nameof(Resources.Strings.QuerySupportedRangesFailed));
                Log.Error(message, ex);
                // A LocalizableException supplies its own UiMessage; any other exception shows its
                // plain Message.
                var exceptionMessageForUi = ex is LocalizableException localizableException ? localizableException.UiMessage : ex.Message;
                foreach (var item in ChannelConfigs.OfType<MccInputChannelConfigurationViewModel>())
                    item.ErrorMessage = Resources.Strings.QuerySupportedRangesFailed + Environment.NewLine + exceptionMessageForUi;
            }
        }
    }
}
