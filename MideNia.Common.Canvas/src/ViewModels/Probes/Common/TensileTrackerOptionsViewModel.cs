/*
 * Holds tracker tuning options as bindable properties that mirror TensileTrackerOptionsDto field
 * for field: point prediction, spatial and temporal window sizes, a probative period, outlier
 * correction and a velocity threshold. Two values are derived. IsTensileTrackerEnabled is true
 * when either prediction or outlier correction is on, and the tooltip text grows when the extended
 * flag is set. The setters of the flags these depend on also raise notifications for the derived
 * values.
 */
using System.ComponentModel;
using System.Runtime.CompilerServices;

using Privenex.Application.Requests.Methods.Dtos;
using MideNia.Common.Canvas.Resources;

namespace MideNia.Common.Canvas.ViewModels.Probes.Common
{
	public class TensileTrackerOptionsViewModel : INotifyPropertyChanged
	{
		private bool _pointPredictionEnabled;
		/// <summary>
		/// Display-only flag: it is not part of the DTO and only affects PointPredictionTooltip.
		/// </summary>
		private bool _showExtendedPointPredictionTooltip;
		/// <summary>
		/// The integer settings and the threshold start at zero and have no range checks, so any
		/// value is stored and copied into the DTO unchanged.
		/// </summary>
		private int  _spatialPoints;
		private int  _temporalHistoryFrames;
		private int  _probativePeriod;
		private bool _outlierCorrectionEnabled;
		private double _velocityThresholdPxPerFrame;

		public event PropertyChangedEventHandler? PropertyChanged;

		public bool PointPredictionEnabled
		{
			get => _pointPredictionEnabled;
			set
			{
				if (_pointPredictionEnabled == value)
					return;

				_pointPredictionEnabled = value;
				// Raised on every change of this flag, even when the derived value stays the same,
				// for example switching prediction off while outlier correction is still on.
				OnPropertyChanged(nameof(IsTensileTrackerEnabled));
				OnPropertyChanged();
			}
		}

		/// <summary>
		/// The extended text is appended to the basic message after a single space; with the flag
		/// off only the basic message is shown.
		/// </summary>
		public string PointPredictionTooltip => ShowExtendedPointPredictionTooltip ? $"{Strings.PredictionLostPointsMsg} {Strings.PredictionLostPointsExtendedMsg}" : Strings.PredictionLostPointsMsg;

		public bool ShowExtendedPointPredictionTooltip
		{
			get => _showExtendedPointPredictionTooltip;
			set
			{
				if (_showExtendedPointPredictionTooltip == value)
					return;

				_showExtendedPointPredictionTooltip = value;
				OnPropertyChanged(nameof(PointPredictionTooltip));
				OnPropertyChanged();
			}
		}

		public int SpatialPoints
		{
			get => _spatialPoints;
			set
			{
				if (_spatialPoints == value)
					return;

				_spatialPoints = value;
				OnPropertyChanged();
			}
		}

		public int TemporalHistoryFrames
		{
			get => _temporalHistoryFrames;
			set
			{
				if (_temporalHistoryFrames == value)
					return;

				_temporalHistoryFrames = value;
				OnPropertyChanged();
			}
		}

		public int ProbativePeriod
		{
			get => _probativePeriod;
			set
			{
				if (_probativePeriod == value)
					return;

				_probativePeriod = value;
				OnPropertyChanged();
			}
		}

		public bool OutlierCorrectionEnabled
		{
			get => _outlierCorrectionEnabled;
			set
			{
				if (_outlierCorrectionEnabled == value)
					return;

				_outlierCorrectionEnabled = value;
				OnPropertyChanged(nameof(IsTensileTrackerEnabled));
				OnPropertyChanged();
			}
		}

		public double VelocityThresholdPxPerFrame
		{
			get => _velocityThresholdPxPerFrame;
			set
			{
				if (_velocityThresholdPxPerFrame == value)
					return;

				_velocityThresholdPxPerFrame = value;
				OnPropertyChanged();
			}
		}

		/// <summary>
		/// For example, prediction off and outlier correction on gives true, and both off gives
		/// false.
		/// </summary>
		public bool IsTensileTrackerEnabled => PointPredictionEnabled || OutlierCorrectionEnabled;

		public TensileTrackerOptionsDto GetDto() => new()
		{
			PointPredictionEnabled = PointPredictionEnabled,
			SpatialPoints = SpatialPoints,
			TemporalHistoryFrames = TemporalHistoryFrames,
			ProbativePeriod = ProbativePeriod,
			OutlierCorrectionEnabled = OutlierCorrectionEnabled,
			VelocityThresholdPxPerFrame = VelocityThresholdPxPerFrame
		};

		public void UpdateFromDto(TensileTrackerOptionsDto dto)
		{
			// Setters are used so listeners hear each changed value; when both flags change,
			// IsTensileTrackerEnabled is raised twice.
			PointPredictionEnabled = dto.PointPredictionEnabled;
			SpatialPoints = dto.SpatialPoints;
			TemporalHistoryFrames = dto.TemporalHistoryFrames;
			ProbativePeriod = dto.ProbativePeriod;
			OutlierCorrectionEnabled = dto.OutlierCorrectionEnabled;
			VelocityThresholdPxPerFrame = dto.VelocityThresholdPxPerFrame;
		}

		protected void OnPropertyChanged([CallerMemberName] string? propertyName = null)
		{
			PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
		}
	}
}
