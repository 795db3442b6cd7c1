/*
 * Reads and replaces the non-null reference line; setting it also takes a value converter.
 */
using Privenex.Domain.Methods.ValueConverters;

using GalriNor.Types.Geometry.Lines;

namespace Privenex.Domain.Probes.Reference.Common;

public interface IReferenceLineSettable : IApiSettable
{
    Line3D ReferenceLine { get; }

    void SetReferenceLine(Line3D referenceLine, IValueConverter valueConverter);
}
