/*
 * Adds analog range choice and error display to one MCC input channel, and stores the chosen range
 * directly in the channel DTO. Until a query fills SupportedAnalogRanges, the list holds only the
 * saved range, or nothing, so the selector shows what is stored. The parent configuration sets the
 * ranges, the query command and the error text through the internal setters. Each setter also
 * raises notices for the properties that depend on it.
 */
using Privenex.Application.Requests.Devices.Dtos;
using MideNia.Settings.ViewModels.DeviceConfigurations;
using Prism.Commands;
using System;
using System.Collections.Generic;
using System.Linq;

namespace MideNia.Outputs.ViewModels
{
    public class MccInputChannelConfigurationViewModel : AnalogInputChannelConfigurationViewModel
    {
        public MccInputChannelConfigurationViewModel(int channelNumber, MccAnalogInputChannelConfigurationDto dto)
            : base(channelNumber, dto)
        {
            // Kept so that AnalogRange reads and writes this same DTO.
            _dto = dto ?? throw new ArgumentNullException(nameof(dto));
            // A saved range gives a one-entry list; with no saved range the list is empty and
            // SelectedAnalogRange returns null.
            SupportedAnalogRanges = _dto.AnalogRange != null
                ? new List<AnalogRange<MccAnalogRangeDto>> { new AnalogRange<MccAnalogRangeDto>(_dto.AnalogRange.Value) }
                : new List<AnalogRange<MccAnalogRangeDto>>();
        }

        /// <summary>
        /// Whitespace-only text counts as no error, so assigning an empty string clears the error
        /// state.
        /// </summary>
        public bool HasErrors => !string.IsNullOrWhiteSpace(ErrorMessage);
        public string ErrorMessage
        {
            get => _errorMessage;
            internal set
            {
                if (string.Equals(_errorMessage, value, StringComparison.Ordinal)) return;

                _errorMessage = value;
                OnPropertyChanged(nameof(HasErrors));
                OnPropertyChanged(nameof(ErrorMessage));
            }
        }

        public DelegateCommand QuerySupportedRangesCommand
        {
            get => _querySupportedRangesCommand;
            internal set
            {
                if (Equals(_querySupportedRangesCommand, value)) return;

                _querySupportedRangesCommand = value;
                OnPropertyChanged(nameof(QuerySupportedRangesCommand));
            }
        }

        /// <summary>
        /// More than one entry means a query has filled the list, because before that it holds at
        /// most the single saved range. A query that returns exactly one range also reads as not
        /// known.
        /// </summary>
        public bool AreSupportedRangesKnown => SupportedAnalogRanges.Count > 1;

        public AnalogRange<MccAnalogRangeDto> SelectedAnalogRange
        {
            // Matches on Range against the DTO value. SingleOrDefault throws if two entries share
            // the same range.
            get => SupportedAnalogRanges.SingleOrDefault(r => r.Range == AnalogRange);
            set
            {
                // Reselecting the same item returns early and raises nothing.
                if (EqualityComparer<AnalogRange<MccAnalogRangeDto>>.Default.Equals(SelectedAnalogRange, value))
                    return;
                AnalogRange = value.Range;
                OnPropertyChanged();
            }
        }

        private MccAnalogRangeDto? AnalogRange
        {
            get => _dto.AnalogRange;
            set
            {
                if (Equals(AnalogRange, value))
                    return;
                // Writes go into the channel DTO passed in at construction.
                _dto.AnalogRange = value;
                OnPropertyChanged(nameof(SelectedAnalogRange));
                OnPropertyChanged();
            }
        }

        private readonly MccAnalogInputChannelConfigurationDto _dto;
        private string _errorMessage;
        private DelegateCommand _querySupportedRangesCommand;
        private IReadOnlyList<AnalogRange<MccAnalogRangeDto>> _supportedAnalogRanges;

        public IReadOnlyList<AnalogRange<MccAnalogRangeDto>> SupportedAnalogRanges
        {
            get => _supportedAnalogRanges;
            internal set
            {
                if (Equals(_supportedAnalogRanges, value))
                    return;

                _supportedAnalogRanges = value;
                // AreSupportedRangesKnown and SelectedAnalogRange are both derived from this list,
                // so both are announced again when it is replaced.
                OnPropertyChanged(nameof(AreSupportedRangesKnown));
                OnPropertyChanged(nameof(SelectedAnalogRange));
                OnPropertyChanged();
            }
        }
    }
}
