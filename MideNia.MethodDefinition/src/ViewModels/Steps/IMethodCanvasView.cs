/*
 * Disposable image canvas with switches for showing the AOI control, keeping AOI sizes
 * synchronized and centering the AOI, plus a way to set user AOIs.
 */
using System;
using System.Collections.Generic;
using MideNia.Common.Canvas;
using GalriNor.Types.Geometry;

namespace MideNia.MethodDefinition.ViewModels.Steps
{
    public interface IMethodCanvasView : IImageCanvasView, IDisposable
    {
        bool ShowAoiControl { get; set; }
        bool SynchronizeAoiSize { get; set; }
        bool IsAoiCentered { get; set; }

        void SetUserAoIs(IReadOnlyList<Rectangle2I> aois);
    }
}
