/*
 * Holds the pixel positions of a coordinate system's origin, X-axis end and optional Y-axis end on
 * one camera, together with label text, and turns them into scale information. StoreAllPoints
 * snapshots the current points and RestoreAllPoints puts that snapshot back. The constructors that
 * take points store them straight away, so GetPhysicalLength can compare later edits against the
 * stored X axis. GetCoordSystemInfo builds a SimpleCoordSystemInfo from the current origin and X
 * point.
 */
using System;
using System.CodeDom.Compiler;
using System.ComponentModel;
using Privenex.Application.Requests.Calibration.Dtos;
using Privenex.Application.Requests.Calibration.Services;
using GalriNor.Types.Calibration;
using GalriNor.Types.Geometry;
using GalriNor.Types.Geometry.Lines;
using WpfCanvas.Overlays.Markers.ViewModels;

namespace MideNia.Common.Canvas.ViewModels.Probes.Common;

public class CoordinateSystemViewModel : ICoordinateSystemViewModel
{
    public CoordinateSystemViewModel(CoordinateSystemPointsDto csPoints, int cameraIndex)
        : this(csPoints.ImagePt0Px, csPoints.ImagePtXPx, csPoints.ImagePtYPx, cameraIndex)
    {
        // Runs after the chained constructor, so the origin label shows the world origin taken
        // from the DTO.
        TextPt0 = csPoints.WorldOrigin.ToString();
    }
        
    /// <summary>
    /// Empty axes, for callers that set the points themselves.
    /// </summary>
    public CoordinateSystemViewModel()
    {
    }

    public CoordinateSystemViewModel(Point2D pt0Px, Point2D ptXPx, Point2D? ptYPx, int cameraIndex)
    {
        // Points are created with WorldMappingResult.NotFound, so they carry no world mapping yet.
        Pt0 = new CameraPointPx(cameraIndex, pt0Px, WorldMappingResult.NotFound);
        PtX = new CameraPointPx(cameraIndex, ptXPx, WorldMappingResult.NotFound);
        // The Y point stays null when no Y position is given.
        PtY = ptYPx == null ? null : new CameraPointPx(cameraIndex, ptYPx.Value, WorldMappingResult.NotFound);
        StoreAllPoints();
    }

    #region IBaseMarkerViewModel Props
    public CameraPointPx? Pt0 { get; set; }
    public CameraPointPx? PtX { get; set; }
    public CameraPointPx? PtY { get; set; }
    
    public string TextX { get; set; }

    public string TextPt0 { get; set; }

    /// <summary>
    /// True when the Y axis points the other way round, making the system left-handed.
    /// </summary>
    public bool IsLeftHanded { get; set; }

    public void StoreAllPoints()
    {
        _lastPt0 = Pt0;
        _lastPtX = PtX;
        _lastPtY = PtY;
    }

    public void RestoreAllPoints()
    {
        Pt0 = _lastPt0;
        PtX = _lastPtX;
        PtY = _lastPtY;
    }
    #endregion

    #region ICoordSystemViewModel Methods

    private CameraPointPx? _lastPt0;
    private CameraPointPx? _lastPtX;
    private CameraPointPx? _lastPtY;

    /// <summary>
    /// Rescales a known physical length to the current X axis. The stored axis gives the size of
    /// one pixel, and that size multiplies the current axis pixel length. For example, a stored
    /// axis of 100 px for 50 units gives 0.5 per pixel, so a current axis of 200 px returns 100.
    /// Returns 0 if any current or stored origin or X point is missing.
    /// </summary>
    public double GetPhysicalLength(double lastValidPhysicalLength)
    {
        if (Pt0 == null || PtX == null || _lastPt0 == null || _lastPtX == null) return 0;
        var pixelLength = _lastPt0.Value.PointPx.DistanceTo(_lastPtX.Value.PointPx);
        var pixelSize = lastValidPhysicalLength / pixelLength;
        return Pt0.Value.PointPx.DistanceTo(PtX.Value.PointPx) * pixelSize;
    }

    /// <summary>
    /// The origin and X point must exist, belong to the same camera and be apart, or an
    /// InvalidOperationException is thrown. PixelSize is the physical length divided by the axis
    /// pixel length, so 25 over 50 px gives 0.5.
    /// </summary>
    public SimpleCoordSystemInfo GetCoordSystemInfo(Point2D worldOrigin, double physicalLength)
    {
        if (Pt0 == null || PtX == null)
        {
            throw new InvalidOperationException("Logic error - X axis must be specified.");
        }
        if (Pt0.Value.CameraIndex != PtX.Value.CameraIndex)
        {
            throw new InvalidOperationException("Logic error - Points must belong to the same camera.");
        }
        var pixelLength = new Line2D(Pt0.Value.PointPx,
            PtX.Value.PointPx).Length;
        if (pixelLength <= 0)
        {
            throw new InvalidOperationException("Logic error - X axis pixel length must have distinct points.");
        }
        var coordSystem = new SimpleCoordSystemInfo();
        coordSystem.XAxis0Px = new Line2D(Pt0.Value.PointPx, PtX.Value.PointPx);

        coordSystem.WorldOrigin = worldOrigin;
        coordSystem.PixelSize = physicalLength / pixelLength;

        return coordSystem;
    }
    #endregion ICoordSystemViewModel
    
    /// <summary>
    /// The label is the offset with one decimal in the current culture, then a new line and the
    /// element name. For example, offsets 1.24 and -3 give "(1.2;-3.0)".
    /// </summary>
    public void UpdateTextPt0(double offsetX, double offsetY, string elementName)
    {
        var strOffset = $"({offsetX:F1};{offsetY:F1})";
        TextPt0 = strOffset + Environment.NewLine + elementName;
    }
    
    public event PropertyChangedEventHandler? PropertyChanged;
}
