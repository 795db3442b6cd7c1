using Privenex.Application.Requests.Common.Dtos;
using Privenex.Application.Requests.Methods.Dtos;
using System.Collections.Generic;

namespace Privenex.Application.Requests.Common.Services
{
    /// <summary>
    /// Service to query information about probes. Each method should have an implementation.
    /// </summary>
    public interface IProbeInfoProvider
    {
        /// <summary>
        /// Returns a collection of resolved dtos with information about supported ComputedValueTypes for a ProbeType
        /// </summary>
        IReadOnlyCollection<ProbeValueInfoDto> GetSupportedComputedValueTypes(ProbeTypeDto probeType, string lengthUnitName, bool include3dTypes);
        /// <summary>
        /// Returns the map value types supported for the probe type, optionally including 3D types.
        /// </summary>
        IReadOnlyCollection<DicMapValueTypeDto> GetSupportedMapValueTypes(ProbeTypeDto probeType, bool include3dTypes);
    }
}
