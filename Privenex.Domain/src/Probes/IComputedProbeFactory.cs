/*
 * Creates computed probes for a method from a list of filtered probe ids, returning a mutable
 * IList.
 */
using System.Collections.Generic;

using Privenex.Domain.Methods;
using Privenex.Domain.Methods.Values;

using GalriNor.Types.Utilities;

namespace Privenex.Domain.Probes;

public interface IComputedProbeFactory
{
    IList<IComputedProbe> CreateComputedProbesForMethod(Method method, IReadOnlyList<string> filteredProbeIds);
}
