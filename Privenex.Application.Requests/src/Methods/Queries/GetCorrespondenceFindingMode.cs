using Privenex.Application.Requests.Common.Requests;

using Privenex.Application.Requests.Methods.Dtos;

using MediatR;

namespace Privenex.Application.Requests.Methods.Queries
{
    /// <summary>
    /// Gets the correspondence finding mode of the specified method.
    /// </summary>
    public class GetCorrespondenceFindingMode : IMethodSpecificRequest<CorrespondenceFindingModeDto>
    {
        /// <summary>
        /// The id is not null-checked.
        /// </summary>
        public GetCorrespondenceFindingMode(string methodId)
        {
            
            MethodId = methodId;
        }

        public string MethodId { get; }
    }
}
