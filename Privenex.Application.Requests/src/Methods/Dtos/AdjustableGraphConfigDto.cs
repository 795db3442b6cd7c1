/*
 * Immutable answer describing a graph: one value config drives the X axis, and a read-only list of
 * value configs supplies the plotted series.
 */
using System.Collections.Generic;

namespace Privenex.Application.Requests.Methods.Dtos
{
    public class AdjustableGraphConfigDto
    {
        public AdjustableGraphConfigDto(ValueConfigDto xAxisValue, IReadOnlyList<ValueConfigDto> yAxisValues)
        {
            XAxisValue = xAxisValue;
            YAxisValues = yAxisValues;
        }

        public ValueConfigDto XAxisValue { get; }
        public IReadOnlyList<ValueConfigDto> YAxisValues { get;  }
    }
}
