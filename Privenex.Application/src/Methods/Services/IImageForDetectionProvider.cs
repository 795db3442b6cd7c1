using System;
using System.Collections.Generic;
using GalriNor.Types.Grid;

namespace Privenex.Application.Methods.Services
{
    /// <summary>
    /// Captures camera images for a detection and owns them until disposed.
    /// </summary>
    public interface IImageForDetectionProvider : IDisposable
    {
        IReadOnlyList<CameraImageB> Images { get; }

        void CaptureImages();
    }

    /// <summary>
    /// Creates a new <see cref="IImageForDetectionProvider"/> for each detection.
    /// </summary>
    public interface IImageForDetectionProviderFactory
    {
        IImageForDetectionProvider Create();
    }
}
