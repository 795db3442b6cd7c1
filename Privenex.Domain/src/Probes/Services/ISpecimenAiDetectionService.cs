/*
 * Moves a world line to the specimen center through a display coordinates mapper, returning a
 * nullable line.
 */
using GalriNor.Types.Calibration;
using GalriNor.Types.Geometry.Lines;

namespace Privenex.Domain.Probes.Services;

public interface ISpecimenAiDetectionService
{
    Line3D? MoveLineToSpecimenCenter(IDisplayCoordinatesMapper mapper, Line3D worldLine);
}
