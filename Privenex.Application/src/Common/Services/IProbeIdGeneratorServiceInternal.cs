/*
 * Extends the probe id generator service with a way to supply the ids already in use.
 */
using System.Collections.Generic;
using Privenex.Application.Requests.Common.Services;

namespace Privenex.Application.Common.Services
{
    public interface IProbeIdGeneratorServiceInternal : IProbeIdGeneratorService
    {
        void SetExistingIds(IEnumerable<string> existingIds);
    }
}
