using System.Collections.Generic;
using System.Runtime.Serialization;
using Privenex.Domain.Methods.Values;

namespace Privenex.Domain.Graphs
{
    /// <summary>
    /// Graph configuration that allows reconfigurable graph.
    /// </summary>
    [DataContract(Namespace = "")]
    public class AdjustableGraphConfig
    {
        /// <summary>
        /// The y axis values
        /// </summary>
        [DataMember(Name = nameof(YAxisValues))]
        private List<ProbeValueId> _yAxisValues;

        /// <summary>
        /// Initializes a new instance of the <see cref="AdjustableGraphConfig"/> class.
        /// </summary>
        public AdjustableGraphConfig()
        {
            // The list is created here so the serialized field is never null for instances built
            // in code.
            this._yAxisValues = new List<ProbeValueId>();
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="AdjustableGraphConfig" /> class.
        /// </summary>
        /// <param name="xAxisValue">The value shown on the x axis.</param>
        /// <param name="yAxisValues">The values shown on the y axis.</param>
        public AdjustableGraphConfig(ProbeValueId xAxisValue, IEnumerable<ProbeValueId> yAxisValues)
            : this()
        {
            this.XAxisValue = xAxisValue;
            // The caller's sequence is copied, so later changes to it do not alter this config; a
            // null sequence throws.
            _yAxisValues.AddRange(yAxisValues);
        }

        /// <summary>
        /// Gets the value shown on X axis.
        /// </summary>
        [DataMember(Name = nameof(XAxisValue))]
        public ProbeValueId XAxisValue { get; private set; }

        /// <summary>
        /// Gets the values shown on Y axis.
        /// </summary>
        public IReadOnlyList<ProbeValueId> YAxisValues => this._yAxisValues.AsReadOnly();
    }
}
