/*
 * Mutable description of one computed value. Its value type and origin must be set in an object
 * initializer, while the probe id and unit name default to empty strings.
 */
using Privenex.Application.Requests.Common.Dtos;
using Privenex.Application.Requests.Methods.Dtos;

namespace Privenex.Application.Requests.PostProcessMeasurement.Dtos;

public class ComputedValueDescriptionDto : IComputedValuesDescriptionDto
{
    public required ComputedValueTypeDto ValueType { get; set; }
    public required ComputedValueOriginDto Origin { get; set; }
    public string ProbeId { get; set; } = "";
    public string UnitName { get; set; } = "";
    public bool IsAvailable { get; set; }
    public string? CustomDescription { get; set; }
}
