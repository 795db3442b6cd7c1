/*
 * Supplies a frame index fixed at construction.
 */
using Privenex.Domain.Common;

namespace Privenex.Application.Cameras.Services;

public class SimpleFrameIndexProvider(int frameIndex) : IFrameIndexProvider
{
    public int FrameIndex { get; } = frameIndex;
}
