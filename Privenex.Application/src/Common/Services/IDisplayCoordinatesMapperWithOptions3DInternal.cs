using System.Collections.Generic;
using Privenex.Application.Requests.Common.Services;
using GalriNor.Tracking.Search.Stereo;

namespace Privenex.Application.Common.Services
{
    /// <summary>The 3D mapper with options as the application sees it: its stereo estimates can be read and replaced.</summary>
    public interface IDisplayCoordinatesMapperWithOptions3DInternal : IDisplayCoordinatesMapperWithOptions3D
    {
        List<IStereoEstimate>[] GetStereoEstimatesInternal();

        void SetStereoEstimates(IReadOnlyList<IReadOnlyList<IStereoEstimate>> stereoEstimates);
    }
}
