/*
 * Holds one output channel's analog range choice for binding and raises change notifications for
 * everything derived from it. AnalogRange is the stored value. SelectedAnalogRange is computed by
 * looking that value up in SupportedAnalogRanges, and AreSupportedRangesKnown is computed by
 * counting the list, so each setter also announces the properties that depend on it.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using Privenex.Application.Requests.Devices.Dtos;
using MideNia.Common.Resources;
using MideNia.Settings.ViewModels.DeviceConfigurations;
using JetBrains.Annotations;

namespace MideNia.Outputs.ViewModels
{
    public class MccOutputChannelConfigurationViewModel : INotifyPropertyChanged
    {
        private MccAnalogRangeDto? _analogRange;
        private IReadOnlyList<AnalogRange<MccAnalogRangeDto>> _supportedAnalogRanges;

        public MccOutputChannelConfigurationViewModel([Localizable(false)] int channelNumber,
                                               MccAnalogRangeDto? analogRange)
        {
            Description = $"{Strings.Channel} {channelNumber}: {Strings.AnalogRange}";
            AnalogRange = analogRange;

            // Until ranges are queried, the list holds only the current range, or nothing when it
            // is null, so the selection still resolves to it; one stored range gives Count 1.
            SupportedAnalogRanges = analogRange != null
                ? new[] { new AnalogRange<MccAnalogRangeDto>(analogRange.Value) }.ToList()
                : new List<AnalogRange<MccAnalogRangeDto>>();
        }

        public event PropertyChangedEventHandler PropertyChanged;

        public string Description { get; }

        /// <summary>
        /// True only after a list with at least two entries is assigned; the constructor's list of
        /// zero or one entries never qualifies.
        /// </summary>
        public bool AreSupportedRangesKnown => SupportedAnalogRanges.Count > 1;

        public AnalogRange<MccAnalogRangeDto> SelectedAnalogRange
        {
            // Returns null when the current range is not in the list. Entries must have distinct
            // ranges, because SingleOrDefault throws on a second match.
            get => SupportedAnalogRanges.SingleOrDefault(r => r.Range == AnalogRange);
            set
            {
                if (EqualityComparer<AnalogRange<MccAnalogRangeDto>>.Default.Equals(SelectedAnalogRange, value))
                {
                    return;
                }

                AnalogRange = value.Range;
                OnPropertyChanged(nameof(SelectedAnalogRange));
            }
        }

        public MccAnalogRangeDto? AnalogRange
        {
            get => _analogRange;
            private set
            {
                if (Nullable.Equals(_analogRange, value))
                {
                    return;
                }

                _analogRange = value;
                // The selection is derived from the stored range, so it is announced as well.
                OnPropertyChanged(nameof(SelectedAnalogRange));
                OnPropertyChanged(nameof(AnalogRange));
            }
        }

        public IReadOnlyList<AnalogRange<MccAnalogRangeDto>> SupportedAnalogRanges
        {
            get => _supportedAnalogRanges;
            internal set
            {
                // Lists compare by reference here. Assigning the same instance again is skipped,
                // but any new list notifies, even one with equal contents.
                if (Equals(_supportedAnalogRanges, value))
                {
                    return;
                }

                _supportedAnalogRanges = value;
                OnPropertyChanged(nameof(AreSupportedRangesKnown));
                OnPropertyChanged(nameof(SelectedAnalogRange));
                OnPropertyChanged(nameof(SupportedAnalogRanges));
            }
        }

        protected void OnPropertyChanged(string propertyName)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}
