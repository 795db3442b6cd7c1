/*
 * Holds groups of stereo estimates for data-contract serialization and turns each group into a k-d
 * tree grid searcher.
 */
using System.Collections.Generic;
using System.Linq;
using System.Runtime.Serialization;
using GalriNor.Common.PointSearchers;
using GalriNor.Tracking.Search.Stereo;

namespace Privenex.Domain.Methods
{
    /// <summary>
    /// KnownType lets the serializer read and write these concrete estimate types through the
    /// interface-typed lists.
    /// </summary>
    [KnownType(typeof(ComputedStereoPoint))]
    [KnownType(typeof(ComputedLocation))]
    [DataContract(Name = "StereoEstimateData", Namespace = "")]
    public class StereoEstimateData
    {
        [DataMember(Name = "Estimates", IsRequired = true)]
        List<IStereoEstimate>[] _estimates;

        public StereoEstimateData(List<IStereoEstimate>[] estimates)
        {
            _estimates = estimates;
        }

        /// <summary>
        /// Exposes the stored array directly rather than a copy.
        /// </summary>
        public IReadOnlyList<IReadOnlyList<IStereoEstimate>> Estimates => _estimates;

        public IDynamicGridSearcher<IStereoEstimate>[] CreateGridSearchers()
        {
            // Builds one searcher per inner list, in array order.
            return Estimates.Select(items => new KdTreeDynamicGridSearcher<IStereoEstimate>(items))
                            .OfType<IDynamicGridSearcher<IStereoEstimate>>() // stupid override conflict
                            .ToArray();

        }
    }
}
