/*
 * Exposes the detection guiding line and detection options; MoveLine takes a non-null Line3D, so a
 * null line from ISpecimenAiDetectionService must be handled before calling it.
 */
using Privenex.Domain.Calibrations;
using Privenex.Domain.Computation;
using Privenex.Domain.Methods.ValueConverters;

using GalriNor.Types.Geometry.Lines;

namespace Privenex.Domain.Probes.Reference.Common;

public interface ILineDetectable : IApiSettable
{
    Line3D DetectionGuidingLine { get; }

    IProbeDetectionOptions ProbeDetectionOptions { get; }

    void MoveLine(Line3D detectedLine, IValueConverter valueConverter);
}
