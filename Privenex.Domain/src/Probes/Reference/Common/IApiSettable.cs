/*
 * Base of the settable probe interfaces, giving an Id and a non-null MainPoint.
 */
using GalriNor.Types.Geometry;

namespace Privenex.Domain.Probes.Reference.Common;

public interface IApiSettable
{
    string Id { get; }

    Point3D MainPoint { get; }
}
