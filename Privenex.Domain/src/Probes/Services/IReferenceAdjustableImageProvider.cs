/*
 * Supplies a read-only list of camera images and must be disposed.
 */
using System;
using System.Collections.Generic;

using GalriNor.Types;
using GalriNor.Types.Grid;

namespace Privenex.Domain.Probes.Services;

public interface IReferenceAdjustableImageProvider : IDisposable
{
    IReadOnlyList<CameraImageB> Images { get; }
}
