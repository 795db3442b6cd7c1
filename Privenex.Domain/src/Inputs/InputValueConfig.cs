using System;
using Privenex.Domain.Common;
using Privenex.Domain.Methods.Values;

namespace Privenex.Domain.Inputs
{
    /// <summary>
    /// Represents an input value configuration. Immutable apart from
    /// properties that are not essential for identification and processing.
    /// </summary>
    public class InputValueConfig : IGenericEntity<ProbeValueId>
    {
        /// <summary>
        /// Initializes instance of <see cref="InputValueConfig"/> class instance.
        /// </summary>
        /// <param name="inputValueId">The value id.</param>
        /// <exception cref="ArgumentNullException"><paramref name="inputValueId"/> can't be <c>Null</c>.</exception>
        public InputValueConfig(ProbeValueId inputValueId)
        {
            // The id is the only identity of this config; Description and Unit stay settable
            // because nothing identifies or processes by them.
            this.Id = inputValueId ?? throw new ArgumentNullException(nameof(inputValueId));
            // A non-input id is rejected here so every config built through this constructor
            // refers to an input value.
            if (!this.Id.IsInput)
            {
                throw new ArgumentException("The id does not belong to an input!");
            }
        }

        /// <summary>
        /// Gets the unique value Id.
        /// </summary>
        public ProbeValueId Id { get; }

        /// <summary>
        /// Gets or sets the value description.
        /// </summary>
        public string Description { get; set; }

        /// <summary>
        /// Gets or sets the value unit.
        /// </summary>
        public string Unit { get; set; }
    }
}
