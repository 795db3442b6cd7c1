/*
 * Vector display settings: which vector type is shown and a scaling multiplier.
 */
namespace Privenex.Application.Requests.Methods.Dtos
{
    public class MethodVectorOptionsDto
    {
        public DisplayedVectorTypeDto DisplayedVectorType { get; set; }
        public double VectorMultiplier { get; set; }
    }
}
