/*
 * Query whose answer is a list of method names; its only input is the 3D flag.
 */
using MediatR;
using System.Collections.Generic;

namespace Privenex.Application.Requests.Methods.Queries
{
    public class GetAllExistingMethodNames : IRequest<List<string>>
    {
        public GetAllExistingMethodNames(bool is3D) { Is3D = is3D; }
        public bool Is3D { get; }
    }
}
