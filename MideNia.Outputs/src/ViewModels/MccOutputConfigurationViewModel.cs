/*
 * Edits per-channel analog output ranges of a device configuration and sends load, save, apply,
 * status and range requests through the mediator. LoadDto turns the loaded range array into one
 * channel view model per entry, and SaveChanges rebuilds the array from those channels in the same
 * order. The query command either fills every channel's list of selectable ranges or puts a
 * message in ErrorMessage when it fails.
 */
using Privenex.Application.Requests.Devices.Commands.AnalogOutput;
using Privenex.Application.Requests.Devices.Dtos;
using Privenex.Application.Requests.Devices.Queries.AnalogOutput;
using Privenex.Infrastructure;
using MideNia.Outputs.Resources;
using Privenex.WpfUtils.Tasks;
using JetBrains.Annotations;
using MediatR;
using Prism.Commands;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using System.Threading.Tasks;
using Utils.Logger;

namespace MideNia.Outputs.ViewModels
{
    public class MccOutputConfigurationViewModel : AnalogOutputConfigurationViewModel<MccAnalogOutputConfigurationDto>
    {
        [Localizable(false)] private static readonly ILogger Log = LogManager.GetLogger(typeof(MccOutputConfigurationViewModel));

        private readonly IMediator _mediator;
        [Localizable(false)] private string _errorMessage = string.Empty;

        public MccOutputConfigurationViewModel(IMediator mediator)
        {
            _mediator = mediator;

            ChannelConfigurations = new ObservableCollection<MccOutputChannelConfigurationViewModel>();

            QuerySupportedRangesCommand = new DelegateCommand(OnQuerySupportedRanges);
        }

        [Localizable(false)]
        public override string DeviceName => "MCC DAQ";

        public override DetectionDeviceTypeDto DetectionDeviceType => DetectionDeviceTypeDto.MccOutput;

        /// <summary>
        /// A null, empty or whitespace-only message counts as no error.
        /// </summary>
        public bool HasErrors => !string.IsNullOrWhiteSpace(ErrorMessage);

        [CanBeNull]
        public string ErrorMessage
        {
            get => _errorMessage;
            private set
            {
                if (string.Equals(_errorMessage, value))
                {
                    return;
                }

                _errorMessage = value;
                // HasErrors is derived from this value, so it is raised as well.
                OnPropertyChanged(nameof(HasErrors));
                OnPropertyChanged(nameof(ErrorMessage));
            }
        }

        public ObservableCollection<MccOutputChannelConfigurationViewModel> ChannelConfigurations { get; }

        public DelegateCommand QuerySupportedRangesCommand { get; }

        protected override async Task<MccAnalogOutputConfigurationDto> LoadDto()
        {
            var dto = await _mediator.Send(new LoadMccAnalogOutputConfiguration());

            // Clearing first keeps a reload from appending a second set of channels. Channels are
            // numbered from 0, so the first label reads channel 0.
            ChannelConfigurations.Clear();
            for (var i = 0; i < dto.AnalogRanges.Length; i++)
            {
                var item = new MccOutputChannelConfigurationViewModel(i, dto.AnalogRanges[i]);
                ChannelConfigurations.Add(item);
            }

            return dto;
        }

        public override async Task SaveChanges()
        {
            // Index i of the saved array comes from the i-th channel, matching the order LoadDto
            // created them in; a channel with no range saves null.
            Dto.AnalogRanges = ChannelConfigurations.Select(item => item.AnalogRange).ToArray();
            await _mediator.Send(new SaveMccConfiguration(Dto));
        }

        public override async Task ApplyConfiguration()
        {
            await _mediator.Send(new ApplyMccConfiguration(IsActive));
        }

        public override async Task<bool> IsRunning()
        {
            return await _mediator.Send(new IsMccOutputRunning());
        }

        private void OnQuerySupportedRanges()
        {
            // DelegateCommand takes a synchronous handler, so the asynchronous query is started
            // here and passed to WithLogger with this class's logger rather than awaited.
            OnQuerySupportedRangesAsync().WithLogger(Log);
        }

        private async Task OnQuerySupportedRangesAsync()
        {
            try
            {
                // The query is built from the current Dto. The wrapped list is created once and
                // shared by every channel.
                var ranges = (await _mediator.Send(new GetMccSupportedOutputRanges(Dto)))
                            .Select(r => new Settings.ViewModels.DeviceConfigurations.AnalogRange<MccAnalogRangeDto>(r))
                            .ToList();

                foreach (var item in ChannelConfigurations)
                {
                    item.SupportedAnalogRanges = ranges;
                }

                // Success clears any earlier failure text, which turns HasErrors back to false.
                ErrorMessage = string.Empty;
            }
            catch (System.Exception exception)
            {
                // The log entry uses the text looked up through StringsHelper.GetDefault. The user
                // sees Strings.QuerySupportedRangesFailed followed by UiMessage for a
                // LocalizableException, otherwise the exception's Message. Channel range lists
                // keep their previous contents.
                var message = StringsHelper.GetDefault(Strings.ResourceManager, nameof(Strings.QuerySupportedRangesFailed));
                Log.Error(message, exception);

                ErrorMessage = Strings.QuerySupportedRangesFailed + System.Environment.NewLine + (exception is LocalizableException le ? le.UiMessage : exception.Message);
            }
        }
    }
}
