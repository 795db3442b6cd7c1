/*
 * Chooses between circle pair and specimen AI probe detection, and holds the option object for
 * each kind alongside the selected kind as a bindable property. The constructor selects specimen
 * AI when the license manager reports that feature, and circle pair otherwise. CreateDto asks the
 * selected option object for its DTO. UpdateFromDto does the reverse: it switches the selection to
 * match the DTO's runtime type, then hands the DTO to the matching option object.
 */
using System;
using System.ComponentModel;
using System.Runtime.CompilerServices;
using System.Windows.Input;

using Privenex.Application.Requests.Methods.Dtos;
using Privenex.Application.Requests.Settings.Dtos;
using MideNia.Common.Options;
using Sentinel.Licensing;

namespace MideNia.Common.Canvas.ViewModels.Probes.Common
{
	public class ProbeDetectionOptionsViewModel : INotifyPropertyChanged
	{
		private DetectionTypeDto _selectedDetectionType;
		private bool _isCirclePairDetectionSupported = true;
		private string _lengthUnitName;

		public event PropertyChangedEventHandler? PropertyChanged;

		public CirclePairDetectionOptions CirclePairDetectionOptions { get; }
		public SpecimenAiDetectionOptions SpecimenAiDetectionOptions { get; }

		public DetectionTypeDto SelectedDetectionType
		{
			get => _selectedDetectionType;
			set
			{
				if (_selectedDetectionType == value)
					return;

				_selectedDetectionType = value;
				// Both selection flags are computed from SelectedDetectionType, so they are
				// notified on every change or bindings to them would show stale values.
				OnPropertyChanged(nameof(IsCirclePairDetectionSelected));
				OnPropertyChanged(nameof(IsSpecimenShapeAiDetectionSelected));
				OnPropertyChanged();
			}
		}

		public string LengthUnitName
		{
			get => _lengthUnitName;
			// Private setter, so only the constructor assigns this; the ordinal comparison treats
			// a change of letter case as a new value.
			private set
			{
				if (string.Equals(_lengthUnitName, value, StringComparison.Ordinal))
					return;

				_lengthUnitName = value;
				OnPropertyChanged();
			}
		}

		public bool IsCirclePairDetectionSupported
		{
			get => _isCirclePairDetectionSupported;
			set
			{
				if (_isCirclePairDetectionSupported == value)
					return;

				_isCirclePairDetectionSupported = value;
				// CanChangeDetectionType depends on this flag and on
				// IsSpecimenAiDetectionSupported. Only this flag can change after construction, so
				// only this setter raises that notification.
				OnPropertyChanged(nameof(CanChangeDetectionType));
				OnPropertyChanged();
			}
		}

		public bool IsCirclePairDetectionSelected => SelectedDetectionType == DetectionTypeDto.CirclePair;
		public bool IsSpecimenShapeAiDetectionSelected => SelectedDetectionType == DetectionTypeDto.SpecimenAi;
		private bool IsSpecimenAiDetectionSupported { get; }
		/// <summary>
		/// False if either kind is unavailable; without the AI feature it stays false even while
		/// circle pair is supported.
		/// </summary>
		public bool CanChangeDetectionType => IsCirclePairDetectionSupported && IsSpecimenAiDetectionSupported;

		public ICommand TryDetectProbeCommand { get; }

		public ProbeDetectionOptionsViewModel(
			ILicenseManager licenseManager,
			ICommand tryDetectProbeCommand,
			CirclePairDetectionOptions circlePairDetectionOptions,
			SpecimenAiDetectionOptions specimenAiDetectionOptions,
			string lengthUnitName)
		{
			CirclePairDetectionOptions = circlePairDetectionOptions;
			SpecimenAiDetectionOptions = specimenAiDetectionOptions;
			TryDetectProbeCommand = tryDetectProbeCommand;
			LengthUnitName = lengthUnitName;
			IsSpecimenAiDetectionSupported = licenseManager.IsFeatureAvailable(Feature.SpecimenShapeAiDetection);
			// Runs through the setter, but no handler can be attached yet, so the notifications it
			// raises reach no one.
			SelectedDetectionType = IsSpecimenAiDetectionSupported ? DetectionTypeDto.SpecimenAi : DetectionTypeDto.CirclePair;
		}

		public ProbeDetectionOptionsDto CreateDto()
		{
			// Any value other than the two known kinds throws NotSupportedException.
			return SelectedDetectionType switch
			{
				DetectionTypeDto.CirclePair => CirclePairDetectionOptions.CreateDto(),
				DetectionTypeDto.SpecimenAi => SpecimenAiDetectionOptions.CreateDto(),
				_ => throw new NotSupportedException("Unexpected options type.")
			};
		}

		public void UpdateFromDto(ProbeDetectionOptionsDto dto)
		{
			// Type patterns never match null, so a null dto falls to the default branch and
			// throws. In the matching branches the selection is set before the options object is
			// updated.
			switch (dto)
			{
				case CirclePairDetectionOptionsDto circlePairDto:
					SelectedDetectionType = DetectionTypeDto.CirclePair;
					CirclePairDetectionOptions.UpdateFromDto(circlePairDto);
					break;
				case SpecimenAiDetectionOptionsDto specimenAiDto:
					SelectedDetectionType = DetectionTypeDto.SpecimenAi;
					SpecimenAiDetectionOptions.UpdateFromDto(specimenAiDto);
					break;
				default:
					throw new NotSupportedException("Unexpected options type.");
			}

		}

		protected void OnPropertyChanged([CallerMemberName] string? propertyName = null)
		{
			PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
		}
	}
}
