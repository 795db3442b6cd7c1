/*
 * Describes a computed value by its probe id, its value type, its unit name and a custom
 * description.
 */
using Privenex.Application.Requests.Methods.Dtos;

namespace Privenex.Application.Requests.Common.Dtos
{
    public interface IComputedValuesDescriptionDto
    {
        string ProbeId { get; }

        ComputedValueTypeDto ValueType { get; }

        string UnitName { get; }

        string CustomDescription { get; }
    }
}
