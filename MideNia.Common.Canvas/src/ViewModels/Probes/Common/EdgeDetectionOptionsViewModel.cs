/*
 * Holds edge detection settings as bindable properties whose setters raise PropertyChanged only
 * when the value actually changes, plus a command slot the owner fills with the detection action.
 * GetDto and UpdateFromDto carry just four settings: detect at start, minimum gradient, width
 * correction factor and show detection range. The availability, enabled, automatic detection,
 * alignment and axial line flags live only in this object and are set directly by its owner.
 */
using System.ComponentModel;
using System.Runtime.CompilerServices;
using System.Windows.Input;

using Privenex.Application.Requests.Methods.Dtos;

namespace MideNia.Common.Canvas.ViewModels.Probes.Common
{
	public class EdgeDetectionOptionsViewModel : INotifyPropertyChanged
	{
		/// <summary>
		/// Starts at zero and has no range check, so any short value is stored and copied into the
		/// DTO as is.
		/// </summary>
		private short _minGradientForEdge;
		/// <summary>
		/// Starts at 0.0. The setter compares with ==, and NaN never equals itself, so assigning
		/// NaN raises PropertyChanged on every assignment.
		/// </summary>
		private double _widthCorrectionFactor;
		/// <summary>
		/// Defaults: width correction available, edge alignment enabled, detection range shown
		/// available and automatic detection available start true; edge alignment available,
		/// detection range shown enabled and axial line available start false.
		/// </summary>
		private bool _isWidthCorrectionFactorAvailable = true;
		private bool _areEdgesDetectedAutomatically;
		private bool _areEdgesDetectedAtStart = true;
		private bool _areEdgesAligned = true;
		private bool _isEdgesAlignmentAvailable;
		private bool _isEdgesAlignmentEnabled = true;
		private bool _isDetectionRangeShown;
		private bool _isDetectionRangeShownEnabled;
		private bool _isDetectionRangeShownAvailable = true;
		private bool _isAutomaticDetectionAvailable = true;
		private bool _alignAxialLine;
		private bool _isAlignAxialLineAvailable;

		public event PropertyChangedEventHandler? PropertyChanged;

		/// <summary>
		/// Gets or sets the command that attempts to detect the edges.
		/// </summary>
		public ICommand? TryToDetectEdgesCommand { get; set; }

		/// <summary>
		/// Not written by GetDto or read by UpdateFromDto, so a DTO round trip leaves this flag as
		/// it was.
		/// </summary>
		public bool AreEdgesDetectedAutomatically
		{
			get => _areEdgesDetectedAutomatically;
			set
			{
				if (_areEdgesDetectedAutomatically == value)
					return;

				_areEdgesDetectedAutomatically = value;
				OnPropertyChanged();
			}
		}

		/// <summary>
		/// Starts true and maps to DetectEdgesAtStart in both directions of the DTO conversion.
		/// </summary>
		public bool AreEdgesDetectedAtStart
		{
			get => _areEdgesDetectedAtStart;
			set
			{
				if (_areEdgesDetectedAtStart == value)
					return;

				_areEdgesDetectedAtStart = value;
				OnPropertyChanged();
			}
		}

		public bool AreEdgesAligned
		{
			get => _areEdgesAligned;
			set
			{
				if (_areEdgesAligned == value)
					return;

				_areEdgesAligned = value;
				OnPropertyChanged();
			}
		}

		public bool IsEdgesAlignmentAvailable
		{
			get => _isEdgesAlignmentAvailable;
			set
			{
				if (_isEdgesAlignmentAvailable == value)
					return;

				_isEdgesAlignmentAvailable = value;
				OnPropertyChanged();
			}
		}

		public bool IsEdgesAlignmentEnabled
		{
			get => _isEdgesAlignmentEnabled;
			set
			{
				if (_isEdgesAlignmentEnabled == value)
					return;

				_isEdgesAlignmentEnabled = value;
				OnPropertyChanged();
			}
		}

		public bool IsDetectionRangeShown
		{
			get => _isDetectionRangeShown;
			set
			{
				if (_isDetectionRangeShown == value)
					return;

				_isDetectionRangeShown = value;
				OnPropertyChanged();
			}
		}

		public bool IsDetectionRangeShownEnabled
		{
			get => _isDetectionRangeShownEnabled;
			set
			{
				if (_isDetectionRangeShownEnabled == value)
					return;

				_isDetectionRangeShownEnabled = value;
				OnPropertyChanged();
			}
		}

		public bool IsDetectionRangeShownAvailable
		{
			get => _isDetectionRangeShownAvailable;
			set
			{
				if (_isDetectionRangeShownAvailable == value)
					return;

				_isDetectionRangeShownAvailable = value;
				OnPropertyChanged();
			}
		}

		public bool IsAutomaticDetectionAvailable
		{
			get => _isAutomaticDetectionAvailable;
			set
			{
				if (_isAutomaticDetectionAvailable == value)
					return;

				_isAutomaticDetectionAvailable = value;
				OnPropertyChanged();
			}
		}

		public short MinGradientForEdge
		{
			get => _minGradientForEdge;
			set
			{
				if (_minGradientForEdge == value)
					return;

				_minGradientForEdge = value;
				OnPropertyChanged();
			}
		}

		public double WidthCorrectionFactor
		{
			get => _widthCorrectionFactor;
			set
			{
				if (_widthCorrectionFactor == value)
					return;

				_widthCorrectionFactor = value;
				OnPropertyChanged();
			}
		}

		public bool IsWidthCorrectionFactorAvailable
		{
			get => _isWidthCorrectionFactorAvailable;
			set
			{
				if (_isWidthCorrectionFactorAvailable == value)
					return;

				_isWidthCorrectionFactorAvailable = value;
				OnPropertyChanged();
			}
		}

		public bool AlignAxialLine
		{
			get => _alignAxialLine;
			set
			{
				if (_alignAxialLine == value)
					return;

				_alignAxialLine = value;
				OnPropertyChanged();
			}
		}

		public bool IsAlignAxialLineAvailable
		{
			get => _isAlignAxialLineAvailable;
			set
			{
				if (_isAlignAxialLineAvailable == value)
					return;

				_isAlignAxialLineAvailable = value;
				OnPropertyChanged();
			}
		}

		/// <summary>
		/// Builds a new DTO from the current values on each call; later changes to the view model
		/// do not reach DTOs already returned.
		/// </summary>
		public EdgeDetectionOptionsDto GetDto() => new()
		{
			DetectEdgesAtStart = AreEdgesDetectedAtStart,
			MinGradientForEdge = MinGradientForEdge,
			WidthCorrectionFactor = WidthCorrectionFactor,
			ShowDetectionRange = IsDetectionRangeShown
		};

		/// <summary>
		/// Goes through the public setters, so each of the four properties raises PropertyChanged
		/// only if the incoming value differs, and every other flag keeps its current value.
		/// </summary>
		public void UpdateFromDto(EdgeDetectionOptionsDto dto)
		{
			AreEdgesDetectedAtStart = dto.DetectEdgesAtStart;
			MinGradientForEdge = dto.MinGradientForEdge;
			WidthCorrectionFactor = dto.WidthCorrectionFactor;
			IsDetectionRangeShown = dto.ShowDetectionRange;
		}

		protected void OnPropertyChanged([CallerMemberName] string? propertyName = null)
		{
			PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
		}
	}
}
