/*
 * Supplies default option DTOs for computation, correspondence finding, and probe, circle and
 * specimen detection. It also returns, as a tuple, the default DIC area color scale type with its
 * contour line count.
 */
using Privenex.Application.Requests.Methods.Dtos;
using Privenex.Application.Requests.Settings.Dtos;

namespace Privenex.Application.Requests.Methods.Factories;

public interface IComputationOptionsFactory
{
    PointComputationOptionsDto CreateDefault();
    
    /// <summary>
    /// Returns the same DTO type as CreateDefault, in its transversal variant.
    /// </summary>
    PointComputationOptionsDto CreateTransversal();
    
    TensileTrackerOptionsDto CreateForTensileTracker();

    MethodComputationOptionsDto CreateMethodDefault();
    
    CorrespondenceFinderOptionsDto CreateCorrespondenceFinderDefault();
    
    ProbeDetectionOptionsDto CreateProbeDetectionOptionsDefault();
    
    CircleDetectionOptionsDto CreateCircleDetectionOptionsDefault();
    
    SpecimenAiDetectionOptionsDto CreateSpecimenAiDetectionOptionsDefault();
    
    (DicAreaColorScaleTypeDto dicAreaColorScaleType, int contourLinesCount) CreateDicAreaColorScaleDefault();
}
