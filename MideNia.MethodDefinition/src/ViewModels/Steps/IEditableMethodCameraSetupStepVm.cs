/*
 * Lets callers push a list of integer rectangles into a camera setup step as user AOIs.
 */
using System.Collections.Generic;
using GalriNor.Types.Geometry;

namespace MideNia.MethodDefinition.ViewModels.Steps
{
    public interface IEditableMethodCameraSetupStepVm
    {
        void AdjustUserAoi(IReadOnlyList<Rectangle2I> aois);
    }
}
