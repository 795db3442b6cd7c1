using Privenex.Application.Requests.Common.Dtos;

using System;
using System.Collections.Generic;

namespace Privenex.Application.Requests.Methods.Dtos
{
    /// <summary>
    /// ProbeId and UnitName are fixed at construction, while type, origin, availability, averaging
    /// and tare settings are left to be set afterwards.
    /// </summary>
    public class ComputedValueDescriptionDto : IComputedValuesDescriptionDto
    {
        public ComputedValueDescriptionDto(string probeId, string unitName,
             IList<string> associatedDevices, IList<string> associatedChannels)
        {
            // The device and channel lists are parallel, so index i of one pairs with index i of
            // the other; a count mismatch throws before any property is set. A null list throws
            // NullReferenceException here, not ArgumentNullException.
            if (associatedDevices.Count != associatedChannels.Count)
            {
                throw new ArgumentException("associatedDevices.Count != associatedChannels.Count");
            }

            ProbeId = probeId;
            UnitName = unitName;

            // The lists are stored as passed, not copied, so later changes by the caller show
            // through this object.
            AssociatedDevices = associatedDevices;
            AssociatedChannels = associatedChannels;

        }

        /// <summary>
        /// Gets the probe identifier.
        /// </summary>
        public string ProbeId { get; }

        /// <summary>
        /// Gets or sets the value type.
        /// </summary>
        public ComputedValueTypeDto ValueType { get; set; }

        /// <summary>
        /// Gets the unit name.
        /// </summary>
        public string UnitName { get; }

        /// <summary>
        /// Gets or sets the custom description.
        /// </summary>
        public string CustomDescription { get; set; }

        /// <summary>
        /// Gets the measurement devices taking part in computation of this probe
        /// </summary>
        public IList<string> AssociatedDevices { get; }

        /// <summary>
        /// Gets measurement channels taking part in computation of this probe
        /// </summary>
        public IList<string> AssociatedChannels { get; }

        /// <summary>
        /// Gets or sets the type of record to compute.
        /// </summary>
        public ComputedValueOriginDto Origin { get; set; }

        /// <summary>
        /// Gets or sets whether the probe is available.
        /// </summary>
        public bool IsAvailable { get; set; }

        /// <summary>
        /// Gets or sets the averaging time of the computed value.
        /// </summary>
        public decimal? AveragingSec { get; set; }

        /// <summary>
        /// Gets or sets the tare value of the computed value.
        /// </summary>
        public double TareValue { get; set; }

        /// <summary>
        /// Gets or sets the tare at start setting of the computed value.
        /// </summary>
        public bool TareAtStart { get; set; }
    }
}
