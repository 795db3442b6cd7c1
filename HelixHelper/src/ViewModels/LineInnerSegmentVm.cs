/*
 * Models one line segment with a solid colour and a thickness, plus a fixed brush for its end
 * points, on top of the two stored positions of LineComponentVm. Update sets the colour and
 * thickness, each raising its own notification only when it differs, then moves the end points
 * through the base Update.
 */
#nullable enable

using System.Windows.Media;
using System.Windows.Media.Media3D;

namespace HelixHelper.ViewModels
{
	public class LineInnerSegmentVm : LineComponentVm
	{
		#region Constructor

		public LineInnerSegmentVm(
			Point3D startPosition,
			Point3D endPosition,
			Color lineColor,
			System.Windows.Media.Brush pointColorBrush,
			double zoomInvariantMarkerSize,
			bool isShown)
			: base(startPosition, endPosition, zoomInvariantMarkerSize, isShown)
		{
			LineColor = lineColor;
			PointColorBrush = pointColorBrush;
		}
		#endregion // Constructor

		#region Variables

		//--------------------------------------------

		private Color _lineColor;
		/// <summary>
		/// Starts at 2 until Update supplies another value.
		/// </summary>
		private double _lineThickness = 2;

		//--------------------------------------------
		
		public Color LineColor
		{
			get => _lineColor;
			private set
			{
				// Compares the colours by value, so setting an equal colour raises no
				// notification.
				if (Color.Equals(_lineColor, value)) return;
				_lineColor = value;
				OnPropertyChanged(nameof(LineColor));
			}
		}

		public System.Windows.Media.Brush PointColorBrush { get; }

		public double LineThickness
		{
			get => _lineThickness;
			private set
			{
				if (_lineThickness == value) return;
				_lineThickness = value;
				OnPropertyChanged(nameof(LineThickness));
			}
		}
		#endregion // Variables

		#region Methods

		// Obligatories
		public void Update(Point3D startPosition, Point3D endPosition, Color color, double lineThickness)
		{
			LineColor = color;
			LineThickness = lineThickness;

			// Runs last, so the position notifications follow any colour and thickness changes.
			Update(startPosition, endPosition);
		}
		#endregion // Methods
	}
}
