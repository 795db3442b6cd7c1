/*
 * Models one line segment that carries a material for the line and a fixed brush for its end
 * points, on top of the two stored positions and change notifications of LineComponentVm. Its
 * on-screen line thickness is derived from the base marker size and a stored thickness. Update
 * sets the material and thickness first, raises the notification for the derived thickness, and
 * only then moves the end points through the base Update, which raises the position notifications.
 */
#nullable enable

using System.Windows.Media;
using System.Windows.Media.Media3D;

namespace HelixHelper.ViewModels
{
	public class GradientEdgeVm : LineComponentVm
	{
		#region Constructor

		public GradientEdgeVm(
			Point3D startPosition,
			Point3D endPosition,
			Material initialLineMaterial,
			System.Windows.Media.Brush pointColorBrush,
			double zoomInvariantMarkerSize,
			bool isShown)
			: base(startPosition, endPosition, zoomInvariantMarkerSize, isShown)
		{
			LineMaterial = initialLineMaterial;
			PointColorBrush = pointColorBrush;
		}
		#endregion // Constructor

		#region Variables

		//--------------------------------------------

        private const double ZoomInvariantThicknessCorrectionFactor = 0.25;

        private Material _lineMaterial;
        private double _lineThickness = 2;

		//--------------------------------------------
		
        public Material LineMaterial
        {
            get => _lineMaterial;
            private set
            {
                // Equals skips the notification when the same material instance, or one equal to
                // it, is set again.
                if (Equals(_lineMaterial, value)) return;
                _lineMaterial = value;
                OnPropertyChanged(nameof(LineMaterial));
            }
        }

        public System.Windows.Media.Brush PointColorBrush { get; }
		#endregion // Variables

		#region Public

		// Read-only public
		public override double ZoomInvariantMarkerSize => base.ZoomInvariantMarkerSize;

		/// <summary>
		/// Worked example: marker size 8, thickness 2 and factor 0.25 give 8 * 2 * 0.25 = 4.
		/// </summary>
		public double ZoomInvariantLineThickness => ZoomInvariantMarkerSize * _lineThickness * ZoomInvariantThicknessCorrectionFactor;
		#endregion // Public

		#region Methods

		// Obligatories
		public void Update(
			Point3D startPosition,
			Point3D endPosition,
			Material material,
			double thickness)
		{
			LineMaterial = material;
			// _lineThickness is a plain field with no notifying setter, so nothing tells bindings
			// the thickness changed except the explicit call below.
			_lineThickness = thickness;

            OnPropertyChanged(nameof(ZoomInvariantLineThickness));

			Update(startPosition, endPosition);
		}
		#endregion // Methods
	}
}
