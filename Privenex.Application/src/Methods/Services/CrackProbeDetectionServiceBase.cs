/*
 * Fits a crack probe's position to image edges. It builds width lines from a guiding line, using
 * the layout service, and creates a display-coordinate mapper for the method. It maps the edge
 * options to the domain form and runs the closest-edge line fit on the given camera images. The
 * result is a DTO holding the fitted value and the width the fit produced, or null if the fit
 * finds nothing.
 */
using System;
using Privenex.Application.Common.Services;
using Privenex.Application.Methods.Dtos;
using Privenex.Application.Requests.Methods.Dtos;
using Privenex.Domain.Methods;
using Privenex.Domain.Probes.Services;
using GalriNor.Types.Calibration;
using GalriNor.Types.Geometry.Lines;
using GalriNor.Types.Grid;
using System.Collections.Generic;
using System.Linq;
using WpfCanvas.ProbeServices;

namespace Privenex.Application.Methods.Services;

public abstract class CrackProbeDetectionServiceBase
{
    private readonly ICrackProbeLayoutService _layoutService;
    private readonly IDisplayCoordinatesMapperFactory _mapperFactory;
    
    protected CrackProbeDetectionServiceBase(ICrackProbeLayoutService layoutService, IDisplayCoordinatesMapperFactory mapperFactory)
    {
        _layoutService = layoutService;
        _mapperFactory = mapperFactory;
    }

    protected DetectedCrackProbeDto? DetectCrackProbePosition(EdgeDetectionOptionsDto options, Method method,
        IReadOnlyList<CameraImageB> imgs, Line3D guidingLine, double uniformWidth, int widthLineCount, double offset)
    {
        // A null method fails here, before any layout or mapping work starts.
        if (method == null)
            throw new ArgumentNullException(nameof(method));

        // Each line is cast to nullable Line3D so the list has the element type the fitting call
        // takes. The incoming uniformWidth is used only at this step.
        var widthLines = _layoutService.GetWidthLines(offset, guidingLine, widthLineCount, uniformWidth)
            .Select(o => (Line3D?)o).ToList();
        var mapper = _mapperFactory.Create(method);

        var optionsDomain = options.MapEdgeDetectionOptionsDtoToDomain();
        // uniformWidth is set by the fit (out parameter). The returned DTO carries
        // that fitted width.
        var result = EdgeDetectionService.FitLineToDetectedClosestEdge(optionsDomain, imgs, widthLines, mapper,
            offset, out uniformWidth);
        // When no edge is found, the caller gets null instead of an exception.
        if (result == null)
            return null;

        return new DetectedCrackProbeDto(result.Value, uniformWidth);
    }

    /// <summary>
    /// Passes the width line unchanged to the edge detection service and returns its range line.
    /// </summary>
    public (CameraPointPx? start, CameraPointPx? end) GetDetectionRangeLine(
        (CameraPointPx? start, CameraPointPx? end) widthLine)
    {
        return EdgeDetectionService.GetDetectionRangeLine(widthLine);
    }
}
