/*
 * Method-scoped command that sets the integer computation step of an offline method; neither the
 * id nor the step is validated here, so a zero or negative step passes through.
 */
using Privenex.Application.Requests.Common.Requests;

using MediatR;

namespace Privenex.Application.Requests.PostProcessMeasurement.Commands
{
    /// <summary>
    /// Set the computation step in offline method
    /// </summary>
    public class SetComputationStep : IMethodSpecificRequest
    {
        public SetComputationStep(string methodId, int computationStep)
        {
            MethodId = methodId;
            ComputationStep = computationStep;
        }

        public string MethodId { get; }
        public int ComputationStep { get; }
    }
}
