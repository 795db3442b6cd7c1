/*
 * Method-scoped command that sets the computation range of a method. A null method id is rejected,
 * while the range is stored as given without checks.
 */
using Privenex.Application.Requests.Common.Requests;
using Privenex.Application.Requests.PostProcessMeasurement.Dtos;

using MediatR;

using System;

namespace Privenex.Application.Requests.PostProcessMeasurement.Commands
{
    public class SetComputationRange : IMethodSpecificRequest
    {
        public SetComputationRange(string methodId, ComputationRangeDto range)
        {
            MethodId = methodId ?? throw new ArgumentNullException(nameof(methodId));
            Range = range;
        }

        /// <inheritdoc />
        public string MethodId { get; }

        public ComputationRangeDto Range { get; }
    }
}
