/*
 * A named polygon marker for the canvas overlay whose vertices are replaced wholesale from 2D
 * points of one camera. Most interface members return fixed values: free shapes, no mesh, contour
 * or scale rendering, no custom points and "mm" as the unit. The commit and scale-position methods
 * have empty bodies. Change notifications are raised for vertex replacement, the mesh geometry,
 * the selected mesh point indices and the coordinate converter.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Runtime.CompilerServices;
using GalriNor.Types.Calibration;
using GalriNor.Types.Geometry;
using GalriNor.Types.PolygonArea;
using WpfCanvas.Common;
using WpfCanvas.Common.Overlays.Elements.ViewModels;
using WpfCanvas.Overlays.Markers.ViewModels;
using WpfCanvas.ProbeServices;

namespace MideNia.Calibration.ViewModels.Markers
{
    public class PolygonMarkerViewModel : IPolygonMarkerViewModel
    {
        /// <summary>
        /// Filled only by SetVertices; Holes, CustomPoints and MeshVectorPoints are not populated
        /// by this class.
        /// </summary>
        public IList<CameraPointPx?> Vertices { get; } = new List<CameraPointPx?>();

        public IList<IList<CameraPointPx?>> Holes { get; } = new List<IList<CameraPointPx?>>();

        public IList<CameraPointPx?> CustomPoints { get; } = new List<CameraPointPx?>();

        private MeshCameraPx _meshGeometry = MeshCameraPx.Empty;
        public IList<CameraPointPx?> MeshVectorPoints { get; } = new List<CameraPointPx?>();

        /// <summary>
        /// Array setter compares references, so assigning a new array with the same contents still
        /// raises PropertyChanged.
        /// </summary>
        private int[] _selectedMeshPointIndices = Array.Empty<int>();

        /// <summary>
        /// Null until a converter is assigned through CanvasCoordinateConverter.
        /// </summary>
        private ICoordinateConverter? _canvasCoordinateConverter;


        public PolygonMarkerViewModel(string name)
        {
            Name = name;
        }


        public string Name { get; }

        public bool IsVisible => true;



        public int TemplateWidth => 0;

        public int TemplateHeight => 0;

        public IDisplayCoordinatesMapper CoordinatesMapper { get; } = new DirectDisplayCoordinatesMapper();

        public MeshCameraPx MeshGeometry
        {
            get => _meshGeometry;
            set
            {
                if (Equals(_meshGeometry, value))
                    return;
                _meshGeometry = value;
                OnPropertyChanged();
            }
        }

        public double MinValue => 0.0;

        public double MaxValue => 0.0;

        public PolygonShape MainShape => PolygonShape.Free;

        public PolygonShape HoleShape => PolygonShape.Free;

        public bool RenderWireframeMesh => false;

        public bool RenderTriangleMesh => false;

        public bool RenderContours => false;

        public bool UsesBidirectionalVectors => false;

        public bool UsesCustomPoints => false;

        public string SelectedValueUnit => "mm";

        public int[] SelectedMeshPointIndices
        {
            get => _selectedMeshPointIndices;
            set
            {
                if (Equals(_selectedMeshPointIndices, value))
                    return;
                _selectedMeshPointIndices = value;
                OnPropertyChanged();
            }
        }

        public bool ScaleIsVertical => false;

        public bool ScaleIsCircular => false;

        public int DiscreteScaleSteps => 0;

        public Point2D? ScaleWindowRelativePosition => null;

        public ICoordinateConverter CanvasCoordinateConverter
        {
            get => _canvasCoordinateConverter;
            set
            {
                if (Equals(_canvasCoordinateConverter, value))
                    return;
                _canvasCoordinateConverter = value;
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// Clears the list, then adds each point tagged with the camera index and
        /// WorldMappingResult.NotFound. A single Vertices notification is raised after all points
        /// are added, even when the input is empty.
        /// </summary>
        public void SetVertices(int cameraIndex, IEnumerable<Point2D> vertices)
        {
            Vertices.Clear();
            foreach (Point2D point in vertices)
            {
                Vertices.Add(new CameraPointPx(cameraIndex, point, WorldMappingResult.NotFound));
            }
            OnPropertyChanged(nameof(Vertices));
        }

        public void CommitMainVertexPositionChange(int vertexIndex)
        {
        
        }

        public void CommitHoleVertexPositionChange(int vertexIndex, int holeIndex)
        {
        
        }

        public void CommitCustomPointPositionChange(int customPointIndex)
        {
        
        }

        public void CommitAllPositionChanges()
        {
        }

        public void CommitHolePolygonPositionChanges(int holeIndex)
        {
        
        }

        public void UpdateScalePosition(bool isVertical, Point2D? windowRelativePosition)
        {
            
        }


        /// <summary>
        /// CallerMemberName supplies the calling setter's property name when no name is passed.
        /// </summary>
        private void OnPropertyChanged([CallerMemberName] string? propertyName = null)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }

        public event PropertyChangedEventHandler? PropertyChanged;
    }
}
