/*
 * Holds a timestamped list of computed values; each entry is a nullable ComputedValueDto, so a
 * slot can hold no value at all.
 */
using System.Collections.Generic;

namespace Privenex.Application.Requests.Measurement.Dtos
{
    public class ComputedValuesDto
    {
        public double TimeStampSeconds { get; set; }
        public IList<ComputedValueDto?> Values { get; set; }
    }
}
