/*
 * Detects the closest image edges along transverse width lines. It captures a fresh set of images
 * through a provider and saves them to the realtime image repository. It maps the edge options to
 * the domain form and sends the caller's width line list to the edge detection service. When two
 * or more lines are given and the caller asks for it, aligned detection is used; otherwise each
 * line is handled independently.
 */
using System;
using System.Collections.Generic;
using Privenex.Application.Methods.Dtos;
using Privenex.Application.Requests.Methods.Dtos;
using Privenex.Application.Requests.Methods.Services;
using Privenex.Domain.Methods;
using Privenex.Domain.Probes.Reference.Common;
using Privenex.Domain.Probes.Services;
using Privenex.Domain.Repositories;
using GalriNor.Types.Calibration;
using EdgeDetectionOptions = Privenex.Domain.Probes.Reference.Common.EdgeDetectionOptions;

namespace Privenex.Application.Methods.Services;

public class TransLineDetectionService : SampleEdgeDetectionService, ITransLineDetectionService
{
    public TransLineDetectionService(IImageForDetectionProviderFactory imageForDetectionProviderFactory,
        IImageRepository<RealtimeMethod> imageRepository)
        : base(imageForDetectionProviderFactory, imageRepository)
    {
    }

    public void DetectClosestEdgesPx(EdgeDetectionOptionsDto options,
        IList<(CameraPointPx? start, CameraPointPx? end)> widthLines, bool alignEdges)
    {
        // Null input fails before any camera capture, so no images are taken or saved for a bad
        // call.
        if (widthLines == null)
        {
            throw new ArgumentNullException(nameof(widthLines));
        }

        // The provider is disposed when the method returns, so its images are only valid within
        // this call.
        using var imageProvider = ImageForDetectionProviderFactory.Create();
        imageProvider.CaptureImages();

        DetectionServiceHelper.SaveDetectionImages(ImageRepository, imageProvider.Images);

        var edgeDetectionOptions = OptionsAssembler.MapEdgeDetectionOptionsDtoToDomain(options);

        // For example, alignEdges true with a single line falls back to independent detection,
        // because alignment needs at least two lines.
        if (alignEdges && widthLines.Count >= 2)
        {
            EdgeDetectionService.DetectClosestAlignedEdgesPx(edgeDetectionOptions, imageProvider.Images, widthLines);
        }
        else
        {
            EdgeDetectionService.DetectClosestEdgesPx(edgeDetectionOptions, imageProvider.Images, widthLines);
        }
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
