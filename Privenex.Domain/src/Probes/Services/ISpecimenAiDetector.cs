/*
 * Finds a nullable specimen rectangle in one camera image, or centers a world line using several
 * images; unlike ISpecimenAiDetectionService, it takes the images explicitly.
 */
using System.Collections.Generic;

using GalriNor.Types.Geometry;
using GalriNor.Types.Geometry.Lines;
using GalriNor.Types.Geometry.Transforms;

namespace Privenex.Domain.Probes.Services;

public interface ISpecimenAiDetector
{
    Rectangle2D? DetectSpecimen(GalriNor.Types.Grid.CameraImageB cameraImage);

    Line3D? MoveLineToSpecimenCenter(GalriNor.Types.Calibration.IDisplayCoordinatesMapper mapper,
        IReadOnlyList<GalriNor.Types.Grid.CameraImageB> images, Line3D worldLine);
}
